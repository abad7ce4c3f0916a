using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zensaro.AnalysisApplication.QCResults;

namespace QCResults.Tests
{
    public class QCSettingTests
    {
        private static QCConfigFile Load(string path)
        {
            var actions = new Dictionary<string, KeyValuePair<string, ActionType>>();
            return new QCConfigFile(path, ref actions);
        }

        [Fact]
        public void LibrarySettingGivesArrayTypeAndThresholdsThatTestValuesByOperator()
        {
            QCConfigFile setting = Load(TestFiles.Library("ArrayA.awqcConfig"));

            Assert.Equal("ArrayA", setting.ArrayType);
            Assert.Equal("calvin", setting.FileFormat);
            QCThreshold callRate = setting.Thresholds.Single(t => t.Name == "CallRate");
            QCThreshold gender = setting.Thresholds.Single(t => t.Name == "Gender");
            Assert.Equal(ThresholdOperator.GreaterThanOrEqual, callRate.Operator);
            Assert.True(callRate.Pass("95"));
            Assert.False(callRate.Pass("94.9"));
            Assert.False(callRate.Pass("n/a"));
            Assert.True(gender.Pass("female"));
            Assert.False(gender.Pass("Unknown"));
        }
    }
}
