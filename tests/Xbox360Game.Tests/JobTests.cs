using Xunit;

namespace Xbox360Game.Tests
{
    public class JobTests
    {
        [Fact]
        public void Start_ReachesTitleWithStorageChosen()
        {
            GameThread.Run(() =>
            {
                using (Driver d = new Driver())
                {
                    Pad pad = d.Plug();
                    d.ToMenu();
                    Assert.Equal(1280, d.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
                    Assert.Equal(720, d.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
                    Assert.True(Driver.Get<bool>(d.Game, "storageComp"));
                    Assert.Equal(1000000, d.ComData.highScoreNow);
                }
            });
        }
    }
}
