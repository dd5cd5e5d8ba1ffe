public class X { [Xunit.Fact] public void T() {} }
