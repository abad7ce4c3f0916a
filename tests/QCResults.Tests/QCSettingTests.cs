/*
 * Tests that QC configuration files load into an array type and thresholds that judge a result
 * value by their operator, and that the custom-threshold editor writes a new file which loads back
 * with the chosen thresholds. Load reads a file with a fresh action dictionary. Setting writes a
 * minimal configuration around the Expression elements it is given. Editor builds the view model
 * over the given settings, with a fake message box and a fake service whose library path is the
 * library folder and whose user settings file lies in a new folder. Each test uses its own
 * folders, so the tests share no files.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zensaro.AnalysisApplication.QCResults;

namespace QCResults.Tests
{
    public class QCSettingTests
    {
        private static QCConfigFile Load(string path)
        {
            // The constructor takes the dictionary by ref and fills it, as the last test shows, so
            // a new one per call keeps loads from sharing entries.
            var actions = new Dictionary<string, KeyValuePair<string, ActionType>>();
            return new QCConfigFile(path, ref actions);
        }

        [Fact]
        public void LibrarySettingGivesArrayTypeAndThresholdsThatTestValuesByOperator()
        {
            QCConfigFile setting = Load(TestFiles.Library("ArrayA.awqcConfig"));

            Assert.Equal("ArrayA", setting.ArrayType);
            QCThreshold callRate = setting.Thresholds.Single(t => t.Name == "CallRate");
            QCThreshold gender = setting.Thresholds.Single(t => t.Name == "Gender");
            Assert.Equal(ThresholdOperator.GreaterThanOrEqual, callRate.Operator);
            // "95" passes and "94.9" fails, so GreaterThanOrEqual includes the boundary; the
            // non-numeric "n/a" fails.
            Assert.True(callRate.Pass("95"));
            Assert.False(callRate.Pass("94.9"));
            Assert.False(callRate.Pass("n/a"));
            // The text threshold accepts "female" and rejects "Unknown".
            Assert.True(gender.Pass("female"));
            Assert.False(gender.Pass("Unknown"));
        }

        private static string Setting(string dir, string name, string expressions)
        {
            string path = Path.Combine(dir, name + ".awqcConfig");
            // Only the arrayType attribute and a thresholds element are written, so the file holds
            // just the Expression elements the test passes.
            File.WriteAllText(path, "<QCConfiguration arrayType=\"ArrayA\"><thresholds>" + expressions + "</thresholds></QCConfiguration>");
            return path;
        }

        private static (CustomQCConfigViewModel, FakeMessageBox, string) Editor(params QCConfigFile[] settings)
        {
            // The user settings file sits in this folder, and the saved file is read back from the
            // same folder.
            string user = Path.Combine(TestFiles.NewFolder(), "user");
            Directory.CreateDirectory(user);
            var messages = new FakeMessageBox();
            // The library path is the folder holding ArrayA.awqcConfig, so the name "ArrayA"
            // clashes with that file when saving.
            var transmiss = new FakeTransmiss { LibraryPath = Path.GetDirectoryName(TestFiles.Library("ArrayA.awqcConfig")), AWUserSettingFullName = Path.Combine(user, "settings.xml") };
            return (new CustomQCConfigViewModel(settings, settings[0], messages, transmiss), messages, user);
        }

        [Fact]
        public void NewSettingIsSavedBesideTheUserSettingsAndReadsBackWithTheChosenThresholds()
        {
            var (editor, messages, user) = Editor(Load(TestFiles.Library("ArrayA.awqcConfig")));
            CustomThresholdViewModel callRate = editor.Collection.Single(r => r.CurrentThreshold.Name == "CallRate");
            callRate.CurrentOperator = callRate.Operators.Single(o => o.Value == ThresholdOperator.LessThan);
            callRate.Value = "99.5";
            // Single requires exactly one other row, so this leaves CallRate as the only row
            // before the new one is added.
            editor.Collection.Remove(editor.Collection.Single(r => r != callRate));
            // AddCommand appends a row, which the next lines turn into Gender Contains male.
            editor.AddCommand.Execute(null);
            CustomThresholdViewModel added = editor.Collection.Last();
            added.CurrentThreshold = added.Thresholds.Single(t => t.Name == "Gender");
            added.CurrentOperator = added.Operators.Single(o => o.Value == ThresholdOperator.Contains);
            added.Value = "male";

            editor.NewQCFileName = "ArrayA";
            // A name that matches an existing file makes Save return false and show exactly one
            // message.
            Assert.False(editor.Save());
            Assert.Equal("A QC configuration file named 'ArrayA' already exists. Please choose another name.", messages.Shown.Single());
            editor.NewQCFileName = "Strict";
            Assert.True(editor.Save());

            QCConfigFile saved = Load(Path.Combine(user, "Strict.awqcConfig"));
            Assert.Equal("ArrayA", saved.ArrayType);
            // Saved thresholds come back in row order, each tag prefixed with
            // "zensaro-chipsummary-" and each value as typed.
            Assert.Equal(new[] { "zensaro-chipsummary-CallRate LessThan 99.5", "zensaro-chipsummary-Gender Contains male" },
                saved.Thresholds.Select(t => t.Key + " " + t.Operator + " " + t.Threshold));
            // LessThan 99.5 is strict: 99 passes and 99.5 fails.
            Assert.True(saved.Thresholds.First().Pass("99"));
            Assert.False(saved.Thresholds.First().Pass("99.5"));
        }

        [Fact]
        public void TagWithoutMarkerNamesTheThresholdAndAnInvalidOperatorPassesEveryValue()
        {
            QCConfigFile setting = Load(Setting(TestFiles.NewFolder(), "odd",
                "<Expression ixmelorTag=\"MAPD\" typeURI=\"rational\" operator=\"starts-with\" value=\"1\"/>" +
                "<Expression ixmelorTag=\"x-chipsummary-SNPQC\" typeURI=\"rational\" operator=\"greater-than\" value=\"15\"/>"));

            QCThreshold mapd = setting.Thresholds.First();
            // Both tags are kept whole as names, including the one that merely contains
            // "chipsummary".
            Assert.Equal(new[] { "MAPD", "x-chipsummary-SNPQC" }, setting.Thresholds.Select(t => t.Name));
            // The unknown operator is recorded as "tag: operator value", and the threshold is left
            // without an operator.
            Assert.Equal("MAPD: starts-with 1", setting.InvalidOperators.Single());
            Assert.False(mapd.HasOperator);
            // A threshold without an operator passes any value, even null.
            Assert.True(mapd.Pass("0.2"));
            Assert.True(mapd.Pass(null));
            // greater-than is strict: 15 against 15 fails.
            Assert.False(setting.Thresholds.Last().Pass("15"));
        }

        [Fact]
        public void SavedSettingKeepsTheTagAndReverseSignActionOfTheChosenMetric()
        {
            string dir = TestFiles.NewFolder();
            var (editor, _, user) = Editor(Load(Setting(dir, "template",
                "<Expression ixmelorTag=\"zensaro-chipsummary-Waviness\" typeURI=\"rational\" operator=\"less-than\" value=\"0.1\" action=\"ReverseSign\"/>")));
            // The new row is saved along with any rows the editor started with; Assert.All
            // requires every saved threshold to carry the tag and action.
            editor.AddCommand.Execute(null);
            CustomThresholdViewModel added = editor.Collection.Last();
            added.CurrentThreshold = added.Thresholds.Single();
            editor.NewQCFileName = "copy";
            Assert.True(editor.Save());

            var actions = new Dictionary<string, KeyValuePair<string, ActionType>>();
            QCConfigFile saved = new QCConfigFile(Path.Combine(user, "copy.awqcConfig"), ref actions);
            Assert.All(saved.Thresholds, t => Assert.Equal(("zensaro-chipsummary-Waviness", ActionType.ReverseSign), (t.IxmelorKey, t.Action)));
            // Loading fills the dictionary keyed by the tag, with "aw_" put before the tag as the
            // pair's key.
            Assert.Equal("aw_zensaro-chipsummary-Waviness", actions["zensaro-chipsummary-Waviness"].Key);
        }
    }
}
