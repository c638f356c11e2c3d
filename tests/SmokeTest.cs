using Xunit;

public class SmokeTest
{
    [Fact]
    public void Smoke()
    {
        using (Server server = new Server())
        using (Game game = new Game())
        {
            game.Layout("Deck: 405 406", "Col1: 302 *112", "Col2: *311").Start("Klondike", server.ConfigUrl).Do("wait 1", "drag Card311 Card112", "wait 1");
            Assert.Equal("302 *112 *311", Game.Pile("Columns/Col1"));
            Assert.Contains("GET /config.json 200", server.Output);
        }
    }
}
