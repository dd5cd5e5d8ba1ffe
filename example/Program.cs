// The start: Android's part. The stand-in device installs the app, launches the activity marked MainLauncher
// and runs the main looper on the user's steps from standard input.
AndroidDevice.Phone.Run(System.Reflection.Assembly.Load("MineFriendsForms.Droid"));
