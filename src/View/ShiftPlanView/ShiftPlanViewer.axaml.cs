/*
 * A window that shows one shift plan both as a text list and as a rendered image, and saves that
 * plan as image files in two fonts. The constructor renders the Emblem image, fills the list from
 * the plan's string form and shows the image in the image view. The save button takes the next
 * plan ID and exports the Emblem image and a Roboto rendering under that ID.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using SelleRix.FileIO;
using SelleRix.Model;
using SelleRix.Service;
using SelleRix.Util;
using SkiaSharp;

namespace SelleRix.View.ShiftPlanView;

public partial class ShiftPlanViewer : Window
{
    private readonly AppService _appService;
    private readonly ShiftPlan _model;
    private readonly SKImage _image;

    public ShiftPlanViewer (AppService appService, ShiftPlan shiftPlan)
    {
        InitializeComponent();
        _appService = appService;
        _model = shiftPlan;
        // Rendered once here. The image tab and the Emblem export reuse this same image, so saving
        // writes what is shown. Closing the window releases it.
        _image = ShiftPlanIO.GenerateShiftPlanPng(shiftPlan, Constants.FontEmblem);
        Closed += (_, _) => _image.Dispose();

        InitListView();
        InitImageView();
    }

    private void InitListView()
    {
        // Each "; "-separated segment of the plan's string form becomes one list row.
        string[] printableShiftPlan = _model.ToString().Split ("; ");
        ListViewShifts.ItemsSource = printableShiftPlan;
    }

    private void InitImageView()
    {
        ImageView.Source = ShiftPlanIO.ConvertToIImage(_image);
    }

    private void ButtonSaveShiftPlan_Click (object sender, RoutedEventArgs e)
    {
        // Both exports below share this ID, so the two files belong to the same plan.
        int id = _appService.ShiftPlanService.GetNextID();
        ShiftPlanIO.ExportShiftPlan (_image, id, Constants.FontEmblem);
        // The Roboto version is rendered only for export and is never shown in the window.
        ShiftPlanIO.ExportShiftPlan (ShiftPlanIO.GenerateShiftPlanPng (_model, Constants.FontRoboto), id, Constants.FontRoboto);
    }
}
