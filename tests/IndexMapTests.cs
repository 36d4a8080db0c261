/*
 * Checks the three index readers on small inputs. ResIdxMap and ResMetMap read colon-separated
 * lines and take extra entries through Register, while ResPckInfo reads comma-separated lines from
 * a temp file. The assertions state how duplicate, malformed and empty entries are expected to be
 * handled.
 */
using System.IO;
using Xunit;

namespace Nova.Resource.Tests
{
    public class IndexMapTests
    {
        [Fact]
        public void ResIdxMapParsesAndRegisters()
        {
            ResIdxMap map = new ResIdxMap();
            // The first hero mapping is expected to win, so other.bundle is never known as a
            // bundle; the empty key is not a resource.
            map.Parse("hero:hero.bundle\nbad line\nhero:other.bundle\n:empty\n");
            map.Register("town1", "town.bundle");
            // The second Register for town1 is expected to keep town.bundle; only registered
            // names, not parsed ones, are flagged to unload on a scene switch.
            map.Register("town1", "again.bundle");
            Assert.Equal("hero.bundle", map.GetBundle("hero"));
            Assert.Equal("town.bundle", map.GetBundle("town1"));
            Assert.Null(map.GetBundle("nothing"));
            Assert.True(map.HasRes("hero"));
            Assert.False(map.HasRes(""));
            Assert.True(map.HasBundle("town.bundle"));
            Assert.False(map.HasBundle("other.bundle"));
            Assert.True(map.IsUnloadOnSwitchScene("town1"));
            Assert.False(map.IsUnloadOnSwitchScene("hero"));
        }

        [Fact]
        public void ResMetMapParsesAndRegisters()
        {
            ResMetMap map = new ResMetMap();
            // Names after the colon are split on '|' and trimmed, so ' sword ' resolves. A second
            // line for the same bundle is expected to add nothing, so ghost gives null.
            map.Parse("hero.bundle:hero| sword |\nhero.bundle:ghost\n");
            map.Register("ui.bundle", new[] { "icons" });
            Assert.Equal("hero.bundle", map.GetRes("sword"));
            Assert.Equal("ui.bundle", map.GetRes("icons"));
            Assert.Null(map.GetRes("ghost"));
            Assert.True(map.HasRes("hero.bundle"));
            Assert.False(map.HasRes("hero"));
        }

        [Fact]
        public void ResPckInfoLoadsNames()
        {
            string path = Path.GetTempFileName();
            // Only lines with three fields are expected to count: b.pck has two and is absent, and
            // the spaces around c.pck are trimmed.
            File.WriteAllText(path, "a.pck,10,abc\nb.pck,20\n c.pck ,30,def\n");
            ResPckInfo info = new ResPckInfo();
            Assert.True(info.Load(path));
            File.Delete(path);
            Assert.True(info.Contains("a.pck"));
            Assert.True(info.Contains("c.pck"));
            Assert.False(info.Contains("b.pck"));
        }
    }
}
