/*
 * Code-behind for a phone page whose constructor only loads its XAML-defined content.
 */
using Microsoft.Phone.Controls;

namespace FaceMASK
{
    public partial class Help : PhoneApplicationPage
    {
        public Help()
        {
            InitializeComponent();
        }
    }
}
