/*
 * Shows a modal About dialog in which every text, the logo and the window icon come from the
 * caller. Before showing the dialog, it turns a count of remaining days into the license line.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dialogs
{
    public partial class AboutBox : Form
    {
        public AboutBox()
        {
            InitializeComponent();
        }

        // All the information is passed in to this dialog
        // this prevents the assembly the dialog is in from requiring any references
        public DialogResult ShowForm(
            string company,
            string product,
            string version,
            string copyright,
            string description,
            Bitmap logo,
            int daysLeft,
            Icon icon)
        {
            lblCompanyName.Text = company;
            lblCopyright.Text = copyright;
            lblProductName.Text = product;
            lblVersion.Text = version;
            txtDescription.Text = description;
            PictureBox1.Image = logo;
            Icon = icon;

            // A count of exactly 36500 (100 * 365) is treated as perpetual. For example, 30 gives
            // "License expires in 30 days", 0 gives "License expires in 0 days", and any negative
            // count gives the error text. One of the three branches always runs, so the designer's
            // placeholder license text never shows.
            if (daysLeft == 100 * 365)
            {
                lblLicense.Text = "Perpetual license";
            }
            else if (daysLeft >= 0)
            {
                lblLicense.Text = "License expires in " + daysLeft + " days";
            }
            else
            {
                lblLicense.Text = "Error getting the expiry date";
            }

            // Blocks until the form closes. The OK button's handler only calls Close without
            // setting a result, so closing through it returns DialogResult.Cancel.
            return this.ShowDialog();
        }
        private void Button1_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
