using System.Drawing;
using Dialogs;

namespace AboutExample
{
    public static class Program
    {
        // Shows the About box; the first argument is the days left on the license
        public static void Main(string[] args)
        {
            int daysLeft = args.Length > 0 ? int.Parse(args[0]) : 100 * 365;

            new AboutBox().ShowForm(
                "Example Company",
                "Example Product",
                "Version 1.0.0",
                "Copyright 2026 Example Company",
                "An example program that shows the About box.",
                new Bitmap(127, 271),
                daysLeft,
                SystemIcons.Application);
        }
    }
}
