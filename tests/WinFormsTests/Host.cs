using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinFormsTests
{
    /// <summary>
    /// Shows controls in a real window (under Xvfb), so handles exist and their events fire as for a user.
    /// </summary>
    internal static class Host
    {
        public static Form Show(params Control[] controls)
        {
            var form = new Form { Width = 1000, Height = 800, ShowInTaskbar = false };
            form.Controls.AddRange(controls);
            form.Show();
            Application.DoEvents();
            return form;
        }
    }
}
