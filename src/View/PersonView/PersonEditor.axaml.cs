/*
 * Edits an existing Person: it fills the name, surname and hours boxes from the model and lists
 * three timesheet sources, and the edit button passes the entered values to
 * PersonService.EditPerson and closes the window.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using SelleRix.Model;
using SelleRix.Service;
using SelleRix.Util;

namespace SelleRix.View.PersonView;

public partial class PersonEditor : Window
{
    private readonly AppService _appService;
    private readonly Person _model;
    
    public PersonEditor(AppService appService, Person person)
    {
        InitializeComponent();
        _model = person;
        _appService = appService;
        // Tunnel routing runs this handler before the text box inserts typed text, so setting
        // Handled there keeps the character out.
        TextBoxHours.AddHandler(TextInputEvent, TextBoxHours_PreviewTextInput, RoutingStrategies.Tunnel);

        TextBoxName.Text = _model.FirstName;
        TextBoxSurname.Text = _model.Surname;
        TextBoxHours.Text = _model.Hours.ToString();
        
        // No item is selected here, so the user must pick a source before a save is accepted.
        ComboBoxTimeSheetSource.Items.Add(Constants.TimeSheetSourceRandom);
        ComboBoxTimeSheetSource.Items.Add(Constants.TimeSheetSourceGoogle);
        ComboBoxTimeSheetSource.Items.Add(Constants.TimeSheetSourceRandomGoogle);
    }

    private void ButtonEditPerson_Click(object sender, RoutedEventArgs e)
    {
        // An empty or null field, or no chosen source, shows an error and leaves the window open
        // with the model unchanged.
        if (TextBoxName.Text != "" && TextBoxHours.Text != "" && TextBoxSurname.Text != "" && 
            TextBoxName.Text != null && TextBoxHours.Text != null && TextBoxSurname.Text != null && 
            ComboBoxTimeSheetSource.SelectedItem != null)
        {
            _appService.PersonService.EditPerson(_model, 
                TextBoxName.Text, 
                TextBoxSurname.Text,
                int.Parse(TextBoxHours.Text), 
                ComboBoxTimeSheetSource.SelectedItem.ToString()!
            );

            Close();
        }
        else
        {
            ViewService.ShowNoInputError(this);
        }
    }
    
    private void TextBoxHours_PreviewTextInput(object sender, TextInputEventArgs e)
    {
        if (e.Text != null) 
            e.Handled = ViewUtil.CheckNumericText(e.Text);
    }
}
