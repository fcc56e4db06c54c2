using System;
using System.IO;
using System.Linq;
using IBusinessLogic.Entities.FileSystemInfo;
using IBusinessLogic.Entities.Filter;
using IBusinessLogic.Entities.Review;
using Resources.Types;
using Utilities.FileSystem.FilterPattern;
using Xunit;

namespace Tests
{
    public class ReviewAndFilterTests
    {
        [Fact]
        public void ReviewCollectionGoesToJsonAndBackUnchanged()
        {
            var review = new ReviewCollection { AlwaysShow = true };
            review.Fields.Add(new ReviewFieldString { Header = "Camera", Value = "A", Persistent = PersistenceType.Session });
            review.Fields.Add(new ReviewFieldBoolean { Header = "Backup", Value = true, Mandatory = false });
            review.Fields.Add(new ReviewFieldInteger { Header = "Roll", Value = 7, AutoIncrement = true });
            review.Fields.Add(new ReviewFieldDateTime { Header = "Shot", Value = new DateTime(2026, 3, 9, 14, 30, 0), TimeEnabled = true });
            review.Fields.Add(new ReviewFieldHidden { Header = "Project", DefaultValue = "P1" });

            ReviewCollection back = review.ReviewCollectionToJson().JsonToReviewCollection();

            Assert.True(back.AlwaysShow);
            Assert.Equal(review.Fields.Select(field => field.GetType()), back.Fields.Select(field => field.GetType()));
            Assert.Equal(review.Fields.Select(field => field.Header + "=" + field.ValueToString()), back.Fields.Select(field => field.Header + "=" + field.ValueToString()));
            Assert.Equal(PersistenceType.Session, back.Fields[0].Persistent);
            Assert.Equal("P1", ((ReviewFieldHidden)back.Fields[4]).DefaultValue);
            Assert.Equal(new[] { "Camera", "Backup", "Roll", "Date", "Time" }, review.ReviewCollectionToDictionary().Keys.Where(key => key != "Project").ToArray());
        }

        [Fact]
        public void RequireInputTellsWhenARequiredFieldIsEmpty()
        {
            var camera = new ReviewFieldString { Header = "Camera" };
            var notes = new ReviewFieldString { Header = "Notes", Mandatory = false };
            var fields = new ReviewCollection().Fields;
            fields.Add(camera);
            fields.Add(notes);
            fields.Add(new ReviewFieldBoolean { Header = "Backup" });

            Assert.True(fields.RequireInput());
            camera.SetValue("A");
            Assert.False(fields.RequireInput());
            camera.Editable = false;
            camera.Value = null;
            Assert.False(fields.RequireInput());
            Assert.True(new[] { (IReviewField)new ReviewFieldHidden { Header = "Id", Value = "x", Persistent = PersistenceType.Session } }.ToList().RequireInput());
        }

        [Fact]
        public void FilterRulesPassOrRejectFilesByExtension()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            try
            {
                string clip = Path.Combine(folder, "A001.MOV");
                string sidecar = Path.Combine(folder, "A001.xml");
                File.WriteAllText(clip, "clip");
                File.WriteAllText(sidecar, "xml");

                IFilterRule[] doNotCopy = "[{\"comparisonType\":\"!=\",\"extensions\":[\"xml\",\".mhl\"]}]".JsonToFilterRules();
                IFilterRule[] copyOnly = { new FilterRuleExtension { ComparisonType = FilterRuleComparisonType.EQUALS, Extensions = new[] { ".mov" } } };

                Assert.Equal(new[] { "xml", ".mhl" }, doNotCopy.ToExtensionsArray());
                Assert.True(FilterRuleHelper.Pass(doNotCopy, new FileInformation(clip)));
                Assert.False(FilterRuleHelper.Pass(doNotCopy, new FileInformation(sidecar)));
                Assert.True(FilterRuleHelper.Pass(copyOnly, new FileInformation(clip)));
                Assert.False(FilterRuleHelper.Pass(copyOnly, new FileInformation(sidecar)));
                Assert.True(FilterRuleHelper.Pass(copyOnly, new DirectoryInformation(folder)));
                Assert.True(FilterRuleHelper.Pass(null, new FileInformation(sidecar)));
                Assert.Empty("".JsonToFilterRules());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
