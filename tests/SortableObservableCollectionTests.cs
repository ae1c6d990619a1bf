/*
 * Inserts letters out of order, one of them twice, then checks the resulting order and what
 * BinarySearch returns for found and missing items.
 */
using WDUtilities;
using Xunit;

namespace GalsaRex.Tests
{
    public class SortableObservableCollectionTests
    {
        [Fact]
        public void InsertSortedKeepsOrderAndBinarySearchGivesTheInsertionPoint()
        {
            SortableObservableCollection<string> list = new SortableObservableCollection<string>();
            // The second "m" is found as equal and goes next to the first one.
            foreach (string item in new[] { "m", "c", "x", "a", "m" })
                list.InsertSorted(item);

            Assert.Equal(new[] { "a", "c", "m", "m", "x" }, list);
            Assert.Equal(1, list.BinarySearch("c"));
            // "d" is missing, and the first greater item, "m", is at index 2, so the result is ~2.
            Assert.Equal(~2, list.BinarySearch("d"));
            // "z" is greater than every item, so the insertion point is Count, which is 5.
            Assert.Equal(~5, list.BinarySearch("z"));
        }
    }
}
