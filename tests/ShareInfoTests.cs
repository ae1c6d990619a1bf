/*
 * Builds a share list the same way the main window does and checks its order, its handling of
 * duplicate names and how a share shows its drive letter.
 */
using WDUPnP;
using WDUtilities;
using Xunit;

namespace GalsaRex.Tests
{
    public class ShareInfoTests
    {
        [Fact]
        public void SharesListInNameOrderWhateverTheCaseAndShowTheirLetter()
        {
            Device device = new Device { IP = "127.0.0.1" };
            SortableObservableCollection<ShareInfo> shares = new SortableObservableCollection<ShareInfo>();
            // As MainWindow.OnDeviceSharesEnumerated builds the list: one entry a name.
            foreach (string name in new[] { "public", "Music", "photos", "PUBLIC" })
            {
                ShareInfo share = new ShareInfo(name, device);
                // BinarySearch uses Comparer<ShareInfo>.Default, so ShareInfo's own comparison
                // decides both the order and what counts as a duplicate.
                int index = shares.BinarySearch(share);
                if (index < 0)
                    shares.Insert(~index, share);
            }
            // The names differ only in case from "public", so "PUBLIC" was found as a match and
            // skipped, and the case of a name does not affect its place.
            Assert.Equal(new[] { "Music", "photos", "public" }, new[] { shares[0].Name, shares[1].Name, shares[2].Name });

            // The setter keeps the plain letter in Letter, while the getter wraps it in a space
            // and parentheses.
            shares[2].DisplayLetter = "Z:";
            Assert.Equal(" (Z:)", shares[2].DisplayLetter);
            Assert.Equal("Z:", shares[2].Letter);
            Assert.Equal("public (Z:)", shares[2].ToString());
        }
    }
}
