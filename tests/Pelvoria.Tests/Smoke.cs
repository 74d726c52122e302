public class Smoke { [Xunit.Fact] public void Runs() { Xunit.Assert.Equal("PELVORIA", System.Configuration.ConfigurationManager.ConnectionStrings["PELVORIA"]?.Name ?? "none"); } }
