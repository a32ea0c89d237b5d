/*
 * Declares the terminal page's controls, which InitializeComponent fills in and the other partial
 * files use: the device name, and for each of the two ports a label, start and stop buttons each
 * with an activity indicator, and a charge label, plus status, cloud and steering controls and a
 * loading overlay.
 */
namespace pribeNor.Views.Engineer.AllChargePoints;

// The controls that InitializeComponent builds in code (the page has no XAML)
public partial class AllChargePointsTerminal
{
    private Label DeviceName;
    private Label Port1;
    private Button StartTransaction1;
    private ActivityIndicator StartLoading1;
    private Button StopTransaction1;
    private ActivityIndicator StopLoading1;
    private Label Port1KwHLabel;
    private Grid Port2Grid;
    private Label Port2;
    private Button StartTransaction2;
    private ActivityIndicator StartLoading2;
    private Button StopTransaction2;
    private ActivityIndicator StopLoading2;
    private Label Port2KwHLabel;
    private Label TransactionStatus;
    private Label StatusMethod;
    private Label UseCloudLabel;
    private Entry WSSteeringLabel;
    private Button UseCloudButton;
    private Button WSSteeringButton;
    private Grid LoadingOverlay;
    private Label ConnectingLbl = new Label();
}
