/*
 * Checks that ShowForm places each given text in its named control and turns daysLeft into the
 * licence line: 36500 gives the perpetual text, 30 the expiry count, and -1 the error text.
 */
using System.Drawing;
using Dialogs;
using Xunit;

namespace Tests
{
    public class AboutBoxTests
    {
        [Theory]
        [InlineData(100 * 365, "Perpetual license")]
        [InlineData(30, "License expires in 30 days")]
        [InlineData(-1, "Error getting the expiry date")]
        public void ShowFormShowsTheTextsAndLicenseLine(int daysLeft, string licenseLine)
        {
            AboutBox box = new AboutBox();
            string[] shown = null;
            // Reads the controls while the box is displayed, then closes it.
            box.Shown += (sender, e) =>
            {
                shown = new[] { box.Controls["lblCompanyName"].Text, box.Controls["lblProductName"].Text, box.Controls["lblVersion"].Text,
                    box.Controls["lblCopyright"].Text, box.Controls["txtDescription"].Text, box.Controls["lblLicense"].Text };
                box.Close();
            };

            box.ShowForm("Company", "Product", "1.2.3", "Copyright 2026", "Description", new Bitmap(10, 10), daysLeft, SystemIcons.Application);

            // If Shown never fired, shown stays null and this assertion fails.
            Assert.Equal(new[] { "Company", "Product", "1.2.3", "Copyright 2026", "Description", licenseLine }, shown);
        }
    }
}
