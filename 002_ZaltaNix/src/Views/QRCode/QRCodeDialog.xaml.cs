/*
 * Modal window that shows a presentation name, its link as text and a QR code encoding that link.
 * The QR code is built as bitmap bytes at error-correction level Q and loaded into a frozen WPF
 * image; if generation throws, the dialog opens without an image. Copy puts the stored link on the
 * clipboard and confirms with a message box; Done closes the window.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using QRCoder;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.QRCode;

public partial class QRCodeDialog : FluentWindow
{
    private readonly string _url;

    public QRCodeDialog(string presentationName, string url)
    {
        InitializeComponent();
        _url = url;
        PresentationTitle.Text = presentationName;
        UrlBox.Text = url;
        GenerateQrCode(url);
    }

    private void GenerateQrCode(string url)
    {
        try
        {
            var qrGenerator = new QRCodeGenerator();
            var qrCodeData = qrGenerator.CreateQrCode(url, QRCodeGenerator.ECCLevel.Q);
            var qrCode = new BitmapByteQRCode(qrCodeData);
            // The argument sets the pixel size of each QR module, so every module is drawn as a 10
            // by 10 pixel square.
            var qrCodeBytes = qrCode.GetGraphic(10);

            using var ms = new MemoryStream(qrCodeBytes);
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // OnLoad reads the whole stream during EndInit, so the image survives the disposal of
            // ms at the end of the method; Freeze then makes it read-only.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = ms;
            bitmapImage.EndInit();
            bitmapImage.Freeze();

            QrImage.Source = bitmapImage;
        }
        catch (Exception)
        {
        }
    }

    private void CopyLink_Click(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(_url);
        System.Windows.MessageBox.Show("Link copied to clipboard.", "Copied", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    }

    private void Done_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
