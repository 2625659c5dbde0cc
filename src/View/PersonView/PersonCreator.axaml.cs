/*
 * A window that gathers a name, surname, hours value and timesheet source, then hands them as
 * strings to the person service and closes. If any field is blank it shows an error instead. Typed
 * text in the hours box is filtered by a tunnel-phase handler.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using SelleRix.Service;
using SelleRix.Util;

namespace SelleRix.View.PersonView;

public partial class PersonCreator : Window
{
    private readonly AppService _appService;
    
    public PersonCreator(AppService appService)
    {
        InitializeComponent();
        
        _appService = appService;
        // Tunnel routing makes the check run before the text box itself receives the typed text.
        TextBoxHours.AddHandler(TextInputEvent, TextBoxHours_PreviewTextInput, RoutingStrategies.Tunnel);

        ComboBoxTimeSheetSource.Items.Add(Constants.TimeSheetSourceRandom);
        ComboBoxTimeSheetSource.Items.Add(Constants.TimeSheetSourceGoogle);
        ComboBoxTimeSheetSource.Items.Add(Constants.TimeSheetSourceRandomGoogle);
    }
    
    private void ButtonCreatePerson_Click(object? sender, RoutedEventArgs e)
    {
        // A missing value in any field keeps the window open with nothing stored.
        if (TextBoxName.Text != "" && 
            TextBoxHours.Text != "" && 
            TextBoxSurname.Text != "" &&
            TextBoxName.Text != null && 
            TextBoxHours.Text != null && 
            TextBoxSurname.Text != null &&
            ComboBoxTimeSheetSource.SelectedItem != null)
        {
            _appService.PersonService.AddNewPerson(TextBoxName.Text, TextBoxSurname.Text, TextBoxHours.Text, ComboBoxTimeSheetSource.SelectedItem.ToString()!);
            Close();
        }
        else
        {
            ViewService.ShowNoInputError(this);
        }
    }

    private void TextBoxHours_PreviewTextInput(object? sender, TextInputEventArgs e)
    {
        // A true result marks the input handled, so the box does not insert those characters.
        if(e.Text != null)
            e.Handled = ViewUtil.CheckNumericText(e.Text);
    }
}
