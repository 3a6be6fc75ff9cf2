/*
 * Initializes the singleton engine from a stopped state and checks that the options set inside the
 * init handler are readable once initAsync returns. This proves the handler runs before initAsync
 * returns. The handler is removed in finally, so later tests sharing the singleton do not collect
 * its results.
 */
using System.Collections.Generic;
using dorritix.avd;
using Xunit;

namespace AVDTest.Tests
{
    public class EngineTests
    {
        // Button_InitEngine 的调用顺序；Engine_onInitResult 在成功时设置三个引擎选项。
        [Fact]
        public void InitEngine_ReportsSuccessAndSetsOptions()
        {
            AVDEngine engine = AVDEngine.instance();
            // Uninit first, so initAsync really starts the engine instead of taking the
            // already-running path.
            if (engine.isWorking()) engine.uninit();
            var results = new List<int>();
            onInitResult handler = result =>
            {
                results.Add(result);
                // Options are set only on success; a failed init records its code and changes
                // nothing.
                if (result != 0) return;
                AVDEngine.instance().setOption(EngineOption.eo_video_codec_priority, "h264");
                AVDEngine.instance().setOption(EngineOption.eo_video_codec_hw_encode, "true");
                AVDEngine.instance().setOption(EngineOption.eo_camera_capability_default, "{\"width\":1280,\"height\":720,\"maxFPS\":20}");
            };
            engine.onInitResult += handler;
            try
            {
                AVDEngine.instance().setLogParams("info stats debug", "AVDTest.log");
                Assert.Equal(0, engine.initAsync("https://avd.example", "key", "secret"));
                Assert.Equal(new[] { 0 }, results);
                Assert.True(engine.isWorking());
                Assert.Equal("h264", engine.getOption(EngineOption.eo_video_codec_priority));
                Assert.Equal("true", engine.getOption(EngineOption.eo_video_codec_hw_encode));
                Assert.Equal("{\"width\":1280,\"height\":720,\"maxFPS\":20}", engine.getOption(EngineOption.eo_camera_capability_default));

                // 已在运行时再次初始化：返回 0，不再回调
                Assert.Equal(0, engine.initAsync("https://avd.example", "key", "secret"));
                // The already-running call did not add a second result; results still holds only
                // the first 0.
                Assert.Single(results);
            }
            finally { engine.onInitResult -= handler; }
        }
    }
}
