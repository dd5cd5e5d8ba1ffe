/*
 * Checks the Android head through World.Run, which takes a device name and steps and returns the
 * printed transcript that the asserts search, and checks Graphics directly on a skin image.
 */
using System;
using System.IO;
using MineFriendsForms.Droid;
using SkiaSharp;
using Xunit;

/// <summary>
/// The Android head on the stand-in device: the launch, About, and the skin's face.
/// </summary>
public class AndroidTests
{
    readonly World world = new World();

    [Fact]
    public void LaunchWithoutAccountAsksToVerifyOnTheSettingsTab()
    {
        string output = world.Run("Alice", "screen");
        Assert.Contains("[alert] Verify your Minecraft account to get started with MineFriends\n", output);
        // With no account the app moves to the Settings tab, shown in brackets on the tab line.
        Assert.Contains("[tabs] Friends Requests [Settings]\n[screen] Settings", output);
        Assert.Contains("cell Click Verify Account to login\n", output);
    }

    [Fact]
    public void AboutShowsTheManifestsVersionName()
    {
        Assert.Contains("label MineFriends v1.0\n", world.Run("Alice", "tap About", "screen"));
    }

    [Fact]
    public void ServerPluginOpensThePluginPage()
    {
        Assert.Contains("[browser] open https://www.spigotmc.org/resources/minefriends.4436/\n", world.Run("Alice", "tap Server plugin"));
    }

    [Fact]
    public void GraphicsCutsTheFaceOfASkinAndScalesIt()
    {
        var graphics = new Graphics();
        byte[] skin = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "skins", "Bob.png"));
        // CropImage with 8, 8, 8, 8 takes the face from the skin and ScaleImage makes it 50 by 50.
        // That square of Bob.png is one green, so every pixel must keep that colour.
        using (var face = SKBitmap.Decode(graphics.ScaleImage(graphics.CropImage(skin, 8, 8, 8, 8), 50, 50)))
        {
            Assert.Equal((50, 50), (face.Width, face.Height));
            Assert.All(face.Pixels, pixel => Assert.Equal(new SKColor(40, 160, 40), pixel));
        }
    }
}
