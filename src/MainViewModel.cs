/*
 * Acts as the window's root view model: it holds the page currently shown and a static Instance
 * through which other view models switch pages. Construction registers Instance before creating
 * the home page, applies one licence text to both the email and PDF libraries, and wires the About
 * dialog. A separate call, SetVersionStatus, turns an edition value into the status text and
 * colour shown for the edition.
 */
using Aspose.Email;
using LicenseApi;
using PstSplit.Core;
using PstSplit.loggers;
using PstSplit.Views;
using System;
using System.Collections.Generic;

namespace PstSplit.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by each constructor call, so it refers to the most recently created MainViewModel;
        /// HomeViewModel's next command switches pages through it.
        /// </summary>
        public static MainViewModel Instance { get; private set; }

        private object _currentView;
        private int _currentIndex = 0;
        private List<object> _pages;

        #region Properties

        public RelayCommand NavigateCommand { get; set; }

        public RelayCommand NextCommand { get; set; }

        public RelayCommand BackCommand { get; set; }

        public RelayCommand AboutCommand { get; set; }

        /// <summary>
        /// The page shown in the window; the pages' commands switch it through Instance.
        /// </summary>
        public object CurrentView
        {
            get { return _currentView; }
            // Raises a change on every assignment, even when the same view is assigned again.
            set { _currentView = value; OnPropertyChanged(nameof(CurrentView)); }
        }

        /// <summary>
        /// Opens the aboutus window modally; the call returns when it closes.
        /// </summary>
        private void About(object parameter)
        {
            new aboutus().ShowDialog();
        }
        #endregion
        public HomeViewModel HomePage { get; private set; }
        public ViewPageViewModel ViewPage { get; set; }

        public MainViewModel()
        {
            // Assigned first so that the home page created next can already reach this instance.
            Instance = this;
            HomePage = new HomeViewModel();

            _currentIndex = 0;
            CurrentView = HomePage;

            AboutCommand = new RelayCommand(About);
            setAsposeLic();
        }

        /// <summary>
        /// Loads one embedded licence text into both the email and the PDF library licence objects;
        /// any failure is logged and swallowed, so startup continues.
        /// </summary>
        private void setAsposeLic()
        {
            try
            {
                Aspose.Email.License license = new Aspose.Email.License();

                string licenseXml = @"<?xml version=""1.0""?>
 <License>
  <Data>
    <LicensedTo>LICENSED_TO_PLACEHOLDER</LicensedTo>
    <EmailTo>licensee@company.example</EmailTo>
    <LicenseType>Developer OEM</LicenseType>
    <LicenseNote>1 Developer And Unlimited Deployment Locations</LicenseNote>
    <OrderID>ORDER_ID_PLACEHOLDER</OrderID>
    <UserID>USER_ID_PLACEHOLDER</UserID>
    <OEM>This is a redistributable license</OEM>
    <Products>
      <Product>Aspose.Total Product Family</Product>
    </Products>
    <EditionType>Professional</EditionType>
    <SerialNumber>SERIAL_NUMBER_PLACEHOLDER</SerialNumber>
    <SubscriptionExpiry>20270720</SubscriptionExpiry>
    <LicenseExpiry>20260820</LicenseExpiry>
    <ExpiryNote>This is a temporary license for non-commercial use only and it will expire on 2026-08-20</ExpiryNote>
    <LicenseVersion>3.0</LicenseVersion>
    <LicenseInstructions>https://purchase.aspose.com/policies/use-license</LicenseInstructions>
  </Data>
  <Signature>LICENSE_SIGNATURE_PLACEHOLDER</Signature>
</License>";
                // Each SetLicense call gets its own fresh stream built from the same text,
                // starting at position zero.
                var stream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(licenseXml));
                license.SetLicense(stream);


                using var stream2 = new System.IO.MemoryStream(
    System.Text.Encoding.UTF8.GetBytes(licenseXml));
                new Aspose.Pdf.License().SetLicense(stream2);

            }
            catch (Exception ex)
            {
                CLogger.GetObject().WriteLog(ex.Message);
            }

        }

        private string _versionStatusText;
        public string VersionStatusText
        {
            get => _versionStatusText;
            set
            {
                // Raises a change on every assignment without comparing values.
                _versionStatusText = value;
                OnPropertyChanged(nameof(VersionStatusText));
            }
        }

        private System.Windows.Media.Brush _versionStatusBrush;
        public System.Windows.Media.Brush VersionStatusBrush
        {
            get => _versionStatusBrush;
            set
            {
                _versionStatusBrush = value;
                OnPropertyChanged(nameof(VersionStatusBrush));
            }
        }


        /// <summary>
        /// Maps the edition to a message and a brush: Pro gives green, an expired Pro licence gives
        /// blue, and every other value, unknown ones included, falls through to the demo text in
        /// red.
        /// </summary>
        public void SetVersionStatus(ToolVersion toolVersion)
        {
            if (toolVersion == ToolVersion.Pro)
            {
                VersionStatusText = "You are using Professional Version.";
                VersionStatusBrush = System.Windows.Media.Brushes.Green;
            }
            else if (toolVersion == ToolVersion.ProLicenseExpire)
            {
                VersionStatusText = "Your license has expired.";
                VersionStatusBrush = System.Windows.Media.Brushes.Blue;
            }
            else
            {
                VersionStatusText = "You are using Demo Version.";
                VersionStatusBrush = System.Windows.Media.Brushes.Red;
            }
        }
    }
}
