/*
 * Tests the preferences manager against files in the fixture's temporary folder. The first test
 * changes a clone, sets it, and reads the saved file back through a second manager. The second
 * test loads a hand-written file holding a single value and checks that the value is kept and the
 * file gains sections it lacked.
 */
using System.IO;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Types.Interfaces;
using Xunit;

namespace Tests.DinaMap
{
    public class PreferencesTests
    {
        [Fact]
        public void ChangedPreferencesAreSavedAndLoadedBack()
        {
            using (var map = new MapFixture())
            {
                var manager = map.Resolve<IPreferencesManager>();
                string file = Path.Combine(map.Dir, "Preferences.config");
                // The file already exists right after the fixture's LoadPreferences call, before
                // any value is set.
                Assert.True(File.Exists(file));
                int changes = 0;
                manager.PreferencesChanged += (s, e) => changes++;

                var changed = manager.ClonePreferences();
                Assert.NotSame(manager.Preferences, changed);
                Assert.True(manager.EqualPreferences(changed));
                changed.Providers.MaxGeometries = 1234;
                changed.Startup.OpenAsReadOnly = true;
                Assert.False(manager.EqualPreferences(changed));
                manager.SetPreferences(changed);
                // Setting a clone equal to the current preferences raises no event, so the count
                // stays at the one from the real change.
                manager.SetPreferences(manager.ClonePreferences());
                Assert.Equal(1, changes);
                // The OpenAsReadOnly change reaches the document's ReadOnly flag.
                Assert.True(map.Document.ReadOnly);

                // A fresh manager built on the same app, whose Name is the test folder, reads what
                // the first one saved.
                var other = new PreferencesManager(map.Resolve<IApp>(), map.Resolve<IXmlSerializationFactory>());
                other.LoadPreferences();
                Assert.Equal(1234, other.Preferences.Providers.MaxGeometries);
                Assert.True(other.Preferences.Startup.OpenAsReadOnly);
            }
        }

        [Fact]
        public void LoadingAnIncompleteFileKeepsItsValuesAndWritesTheMissingOnes()
        {
            using (var map = new MapFixture())
            {
                string file = Path.Combine(map.Dir, "old.preferences");
                // The file holds only Providers/MaxGeometries; after loading, the file also
                // contains an Appearance element.
                File.WriteAllText(file, "<?xml version=\"1.0\"?><ApplicationPreferences><Providers><MaxGeometries>77</MaxGeometries></Providers></ApplicationPreferences>");
                var manager = map.Resolve<IPreferencesManager>();

                manager.LoadPreferences(file);

                Assert.Equal(77, manager.Preferences.Providers.MaxGeometries);
                Assert.Contains("<Appearance>", File.ReadAllText(file));
            }
        }
    }
}
