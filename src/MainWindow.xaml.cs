/*
 * Builds the main window: a MainViewModel becomes its data context, and the licence service's
 * answer at start is passed to SetVersionStatus.
 */
using LicenseApi;
using PstSplit.ToolDetails;
using PstSplit.ViewModels;
using System.Windows;

namespace PstSplit
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            MainViewModel viewModel = new MainViewModel();
            DataContext = viewModel;

            // The edition line shows what the licence service answers at start.
            LicenseController licenseController = new LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);
            // The argument is GetLicenceStatus's timeout.
            viewModel.SetVersionStatus(licenseController.GetLicenceStatus(150000));
        }
    }
}
