namespace GarlaFen
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The frequency dialog: shows and changes the conversion interval in seconds.
    /// </summary>
    public partial class frmOptions : Form
    {
        public frmOptions()
        {
            InitializeComponent();
        }

        private void frmOptions_Load(object sender, EventArgs e)
        {
            nudFrequency.Value = Math.Max(1, frmMain.intInterval / 1000);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            frmMain.intInterval = 1000 * (int)nudFrequency.Value;
        }
    }
}
