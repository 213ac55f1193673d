using System.Collections.Generic;
using System.Linq;
using Syncfusion.Data;
using syrinex.ui.helper;
using Xunit;

namespace Syrinex.Tests.Ui
{
    public class FileExplorerSortTests
    {
        private static FileExplorerObject Row(string name, bool folder, long date, long size) =>
            new FileExplorerObject { Name = name, IsFolder = folder, DateModification = date, Size = size };

        private static string Sorted(IComparer<object> comparer, IEnumerable<FileExplorerObject> rows) =>
            string.Join(",", rows.OrderBy(r => (object)r, comparer).Select(r => r.Name));

        [Fact]
        public void Folders_come_first_then_the_column_then_the_name_and_descending_reverses_it_all()
        {
            _ = TestEnvironment.Platform;
            var rows = new[] { Row("b", false, 5, 10), Row("z", true, 1, 0), Row("a", false, 5, 30), Row("c", false, 2, 20), Row("y", true, 9, 0) };

            Assert.Equal("y,z,a,b,c", Sorted(new FileExplorerNameComparer(ListSortDirection.Ascending), rows));
            Assert.Equal("c,b,a,z,y", Sorted(new FileExplorerNameComparer(ListSortDirection.Descending), rows));
            Assert.Equal("z,y,c,a,b", Sorted(new FileExplorerDateComparer(ListSortDirection.Ascending), rows));
            Assert.Equal("y,z,b,c,a", Sorted(new FileExplorerSizeComparer(ListSortDirection.Ascending), rows));
        }
    }
}
