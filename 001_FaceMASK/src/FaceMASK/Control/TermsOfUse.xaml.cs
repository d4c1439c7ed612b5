using System;
using System.Windows;
using System.Windows.Controls;
using FaceParty.Localization;

namespace FaceMask.Control
{
    /// <summary>
    /// The terms of use, which the user accepts before the first edit
    /// </summary>
    public partial class TermsOfUse : UserControl
    {
        public TermsOfUse()
        {
            InitializeComponent();
            this.TitleText.Text = Strings.title_terms_of_use;
            this.FirstMessageText.Text = Strings.message_terms_of_use_1;
            this.SecondMessageText.Text = Strings.message_terms_of_use_2;
            this.AcceptButton.Content = Strings.title_accept;
        }

        /// <summary>
        /// Raised when the user accepts the terms
        /// </summary>
        public event EventHandler Accepted;

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            EventHandler handler = this.Accepted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
