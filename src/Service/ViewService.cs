/*
 * Static helpers that open the application's windows. Each one constructs its window with the
 * given service and model objects, shows it as a non-modal window owned by sender, and returns it
 * so the caller can react to it or close it. Showing does not wait for the window to close, and no
 * helper keeps a reference after returning.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls;
using SelleRix.Model;
using SelleRix.View.ErrorView;
using SelleRix.View.FilterView;
using SelleRix.View.PersonView;
using SelleRix.View.ShiftPlanView;
using SelleRix.View.ShiftView;

namespace SelleRix.Service;

public static class ViewService
{
    /// <summary>
    /// Each call opens a new window, so repeated calls give separate windows.
    /// </summary>
    public static PersonCreator ShowPersonCreator(Window sender, AppService appService)
    {
        var personCreator = new PersonCreator(appService);
        personCreator.Show(sender);
        return personCreator;
    }

    public static PersonEditor ShowPersonEditor(Window sender, AppService appService, Person person)
    {
        var personEditor = new PersonEditor(appService, person);
        personEditor.Show(sender);
        return personEditor;
    }

    /// <summary>
    /// Receives the person together with the shifts to choose from; ShowShiftPersonSelector below
    /// uses the same pairing in the other direction.
    /// </summary>
    public static PersonShiftSelector ShowPersonShiftSelector(Window sender, AppService appService, Person person,
        ObservableCollection<Shift> shifts)
    {
        var personShiftSelector = new PersonShiftSelector(appService, person, shifts);
        personShiftSelector.Show(sender);
        return personShiftSelector;
    }

    public static ShiftCreator ShowShiftCreator(Window sender, AppService appService)
    {
        var shiftCreator = new ShiftCreator(appService);
        shiftCreator.Show(sender);
        return shiftCreator;
    }

    public static ShiftEditor ShowShiftEditor(Window sender, AppService appService, Shift shift)
    {
        var shiftEditor = new ShiftEditor(appService, shift);
        shiftEditor.Show(sender);
        return shiftEditor;
    }

    public static ShiftPersonSelector ShowShiftPersonSelector(Window sender, AppService appService, Shift shift,
        ObservableCollection<Person> persons)
    {
        var shiftPersonSelector = new ShiftPersonSelector(appService, shift, persons);
        shiftPersonSelector.Show(sender);
        return shiftPersonSelector;
    }

    public static ShiftPlanViewer ShowShiftPlanViewer(Window sender, AppService appService, ShiftPlan shiftPlan)
    {
        var shiftPlanViewer = new ShiftPlanViewer(appService, shiftPlan);
        shiftPlanViewer.Show(sender);
        return shiftPlanViewer;
    }

    public static FilterSelector ShowFilterSelector(Window sender, AppService appService)
    {
        var filterSelector = new FilterSelector(appService);
        filterSelector.Show(sender);
        return filterSelector;
    }

    /// <summary>
    /// The last three helpers create their windows without any service or model object and use only
    /// the owner.
    /// </summary>
    public static NoInputError ShowNoInputError(Window sender)
    {
        var noInputError = new NoInputError();
        noInputError.Show(sender);
        return noInputError;
    }

    public static AreYouSure ShowAreYouSure(Window sender)
    {
        var areYouSure = new AreYouSure();
        areYouSure.Show(sender);
        return areYouSure;
    }

    public static GeneralError ShowGeneralError(Window sender)
    {
        var generalError = new GeneralError();
        generalError.Show(sender);
        return generalError;
    }
}
