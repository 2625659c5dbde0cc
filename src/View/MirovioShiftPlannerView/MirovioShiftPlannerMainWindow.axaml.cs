/*
 * Main window of a shift planner. It loads saved person–shift connections, shows persons, shifts
 * and generated shift plans on three tabs, and opens the create, edit and select dialogs through
 * ViewService. A background calculation fills the shift plan collection, and this window copies
 * that collection's Add and Remove notifications into the plan list on the UI thread. Filter
 * notifications add or remove FilterElement controls, which are kept in a map. The selected tab
 * and the _calcRunning flag decide which buttons are enabled, and persons, shifts and their
 * connections are saved when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using SelleRix.FileIO;
using SelleRix.Model;
using SelleRix.Service;
using SelleRix.Util;
using SelleRix.View.MirovioControls;

namespace SelleRix.View.MirovioShiftPlannerView;

public partial class MirovioShiftPlannerMainWindow : Window
{
    /// <summary>
    /// The cast throws if the running application is not an App instance, so this window assumes
    /// that App owns the shared services.
    /// </summary>
    private readonly AppService _appService = ((App)Application.Current!).AppService;
    /// <summary>
    /// The stop branch cancels this source, and every start replaces it with a new one.
    /// </summary>
    private CancellationTokenSource _cts = new();
    /// <summary>
    /// The task lambda reads this token, which is taken from _cts when a run starts.
    /// </summary>
    private CancellationToken _cancelCalculation;
    private readonly Dispatcher _dispatcher = Dispatcher.UIThread;
    /// <summary>
    /// The map lets a Remove notification find the panel control built for that filter, so the
    /// lookup depends on Filter equality.
    /// </summary>
    private readonly Dictionary<Filter, FilterElement> _filters = new();
    /// <summary>
    /// The flag is set when a run starts and cleared either by the stop click or by that run's
    /// completion handler.
    /// </summary>
    private bool _calcRunning;

    /// <summary>
    /// Connections are loaded before the lists are bound, and the window starts in person mode. The
    /// plan list gets no ItemsSource: only ShiftPlansChanged and the reset handler fill its Items.
    /// </summary>
    public MirovioShiftPlannerMainWindow()
    {
        InitializeComponent();
        LoadData();
        CreateApiFile();
        DeactivateView();
        ViewModePersons();
        
        ListViewPersons.ItemsSource = _appService.PersonService.GetPersonList();
        ListViewShifts.ItemsSource = _appService.ShiftService.GetShiftList();
        
        _appService.PersonService.GetPersonList().CollectionChanged += PersonListChanged;
        _appService.ShiftService.GetShiftList().CollectionChanged += ShiftListChanged;
        _appService.ShiftPlanService.GetShiftPlans().CollectionChanged += ShiftPlansChanged;
        _appService.FilterService.Filters.CollectionChanged += FilterListChanged;
    }

    /// <summary>
    /// Runs GoogleApiLoader's two file-system checks, reading the file before the token.
    /// </summary>
    private void CreateApiFile()
    {
        GoogleApiLoader.CheckFileSystem_ReadFile();
        GoogleApiLoader.CheckFileSystem_ReadToken();
    }

    private void ButtonAddPerson_Click(object? sender, RoutedEventArgs e)
    {
        ViewService.ShowPersonCreator(this, _appService);
    }

    private void ButtonEditPerson_Click(object? sender, RoutedEventArgs e)
    {
        if (ListViewPersons.SelectedItem is Person selectedPerson)
        {
            ViewService.ShowPersonEditor(this, _appService, selectedPerson);
        }
    }

    /// <summary>
    /// The dialog is not awaited, and the delete runs in its Closed handler. The selection is read
    /// when the dialog closes, not when the button was clicked, and nothing happens if the dialog
    /// is declined or no person is selected.
    /// </summary>
    private void ButtonDeletePerson_Click(object? sender, RoutedEventArgs e)
    {
        var confirm = ViewService.ShowAreYouSure(this);
        confirm.Closed += (_, _) =>
        {
            if (!confirm.DialogResult) return;
            if (ListViewPersons.SelectedItem is not Person selectedPerson) return;
            _appService.PersonService.DeletePerson(selectedPerson);
            PersonListChanged(sender, e);
        };
    }

    /// <summary>
    /// The selector receives the person and the whole shift list to choose from.
    /// </summary>
    private void ButtonAddShiftToPerson_Click(object? sender, RoutedEventArgs e)
    {
        if (ListViewPersons.SelectedItem is Person selectedPerson)
        {
            ViewService.ShowPersonShiftSelector(this,  _appService, selectedPerson, _appService.ShiftService.GetShiftList());
        }
    }

    private void ButtonAddShift_Click(object? sender, RoutedEventArgs e)
    {
        ViewService.ShowShiftCreator(this, _appService);
    }

    private void ButtonEditShift_Click(object? sender, RoutedEventArgs e)
    {
        if (ListViewShifts.SelectedItem is Shift selectedShift)
        {
            ViewService.ShowShiftEditor(this, _appService, selectedShift);
        }
    }

    /// <summary>
    /// Follows the same confirm-on-close pattern as person deletion.
    /// </summary>
    private void ButtonDeleteShift_Click(object? sender, RoutedEventArgs e)
    {
        var confirm = ViewService.ShowAreYouSure(this);
        confirm.Closed += (_, _) =>
        {
            if (!confirm.DialogResult) return;
            if (ListViewShifts.SelectedItem is not Shift selectedShift) return;
            _appService.ShiftService.RemoveShift(selectedShift);
            ShiftListChanged(sender, e);
        };
    }

    private void ButtonAddPersonToShift_Click(object? sender, RoutedEventArgs e)
    {
        if (ListViewShifts.SelectedItem is Shift selectedShift)
        {
            ViewService.ShowShiftPersonSelector(this, _appService, selectedShift, _appService.PersonService.GetPersonList());
        }
    }

    private void ButtonOpenShiftPlan_Click(object? sender, RoutedEventArgs e)
    {
        if (ListViewShiftPlans.SelectedItem is ShiftPlan selectedShiftPlan)
        {
            ViewService.ShowShiftPlanViewer(this, _appService, selectedShiftPlan);
        }
    }

    /// <summary>
    /// Existing sheets are cleared first, and then three passes run in order: Google sheets, Google
    /// sheets with the flag set to true, and random sheets. The export result is checked
    /// afterwards: 1 reports an export error, 2 reports a creation error, and any other value shows
    /// nothing. An exception from any pass is logged to the console, and the progress bar is reset
    /// before the error dialog opens.
    /// </summary>
    private async void ButtonGenerateTimesheets_OnClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            _appService.PersonService.ClearTimeSheets();
            ProgressbarCalculation.IsIndeterminate = true;
            await _appService.TimesheetService.GenerateGoogleTimeSheets(_appService.PersonService.GetGoogleTimeSheetList(), false);
            await _appService.TimesheetService.GenerateGoogleTimeSheets(_appService.PersonService.GetRandomGoogleTimeSheetList(), true);
            await _appService.TimesheetService.GenerateRandomTimeSheets(_appService.PersonService.GetRandomTimeSheetList());
            ProgressbarCalculation.IsIndeterminate = false;
            var rt = TimesheetIO.ExportTimesheets(_appService.PersonService.GetPersonList().ToList());
            if (rt == 1)
            {
                var failView = ViewService.ShowGeneralError(this);
                failView.ErrorText = "There was an error exporting the timesheets.";
            }
            if(rt == 2)
            {
                var failView = ViewService.ShowGeneralError(this);
                failView.ErrorText = "There was an error creating the timesheets.";
            }
        }
        catch (Exception exception)
        {
            Console.WriteLine(exception);
            ProgressbarCalculation.IsIndeterminate = false;
            ViewService.ShowGeneralError(this).ErrorText = "There was an error creating the timesheets.";
        }
        
    }

    private void ButtonFilterShiftPlans_Click(object? sender, RoutedEventArgs e)
    {
        ViewService.ShowFilterSelector(this, _appService);
    }

    private void ButtonResetAllFilters_Click(object? sender, RoutedEventArgs e)
    {
        // The plan list is reset before the filters, and the filter panel and map are cleared
        // directly rather than through Remove notifications. Both services swap in new
        // collections, so the window subscribes to those and refills the plan list from them.
        _appService.ShiftPlanService.ResetShiftPlanList();
        _appService.FilterService.ResetAllFilters();
        StackPanelFilterList.Children.Clear();
        _filters.Clear();
        _appService.ShiftPlanService.GetShiftPlans().CollectionChanged += ShiftPlansChanged;
        _appService.FilterService.Filters.CollectionChanged += FilterListChanged;
        ListViewShiftPlans.Items.Clear();
        foreach (var shiftPlan in _appService.ShiftPlanService.GetShiftPlans())
            ListViewShiftPlans.Items.Add(shiftPlan);
    }

    /// <summary>
    /// Each plan takes one ID from GetNextID and is rendered and exported twice under that ID, once
    /// for each font. Three plans therefore use three IDs and produce six exports.
    /// </summary>
    private void ButtonSaveShiftPlans_Click(object? sender, RoutedEventArgs e)
    {
        foreach (var shiftPlan in _appService.ShiftPlanService.GetShiftPlans())
        {
            var i = _appService.ShiftPlanService.GetNextID();
            ShiftPlanIO.ExportShiftPlan(ShiftPlanIO.GenerateShiftPlanPng(shiftPlan, Constants.FontEmblem), i, Constants.FontEmblem);
            ShiftPlanIO.ExportShiftPlan(ShiftPlanIO.GenerateShiftPlanPng(shiftPlan, Constants.FontRoboto), i, Constants.FontRoboto);
        }
    }

    /// <summary>
    /// One button both starts and stops a run. The stop branch clears the flag before calling
    /// ViewModeCalcRunning so that the plan buttons are enabled again, and then cancels the token.
    /// </summary>
    private void ButtonStartCalculation_Click(object? sender, RoutedEventArgs e)
    {
        if (_calcRunning)
        {
            _calcRunning = false;
            ViewModeCalcRunning();
            ButtonStartCalculation.Content = "Start calculation";
            ProgressbarCalculation.IsIndeterminate = false;
            _cts.Cancel();
            return;
        }
        
        // A new run discards the filter controls and their map directly, so no Remove
        // notifications are needed for them.
        StackPanelFilterList.Children.Clear();
        _filters.Clear();
        _appService.ShiftPlanService.RestartShiftPlanList();
        // A cancelled token source cannot be reset, so each run gets a fresh one. The completion
        // handler disposes its own run's source once the task has ended.
        var cts = _cts = new CancellationTokenSource();
        _calcRunning = true; 
        ViewModeCalcRunning();
        _cancelCalculation = _cts.Token;
        ButtonStartCalculation.Content = "Stop calculation";
        ProgressbarCalculation.IsIndeterminate = true;

        // Task.Start schedules the work through the current scheduler, which means it runs off the
        // UI thread. Plans added by the calculation therefore raise ShiftPlansChanged on a worker
        // thread.
        var task = new Task(() =>
        {
            _appService.ShiftPlanService.StartCalculation(_cancelCalculation);
        });
        task.Start();

        // The continuation is registered from the UI thread, so it resumes on Avalonia's
        // synchronization context and may touch controls. It runs on both normal completion and
        // cancellation, and leaves the state alone once a newer run has started.
        task.GetAwaiter().OnCompleted(() =>
        {
            cts.Dispose();
            // A reference check is enough: a later start has already assigned a different source
            // to _cts.
            if (cts != _cts) return;
            _calcRunning = false;
            ViewModeCalcRunning();
            ProgressbarCalculation.IsIndeterminate = false;
            ButtonStartCalculation.Content = "Start calculation";
        });

    }

    /// <summary>
    /// Saving happens on every close, and the close is never cancelled. Connections are written
    /// from the person list.
    /// </summary>
    private void Window_Closing(object? sender, WindowClosingEventArgs e)
    {
        SaveDataToFile.SavePersons(_appService.PersonService.GetPersonList().ToList());
        SaveDataToFile.SaveShifts(_appService.ShiftService.GetShiftList().ToList());
        SaveDataToFile.SavePersonShiftConnections(_appService.PersonService.GetPersonList().ToList());
    }

    
    /// <summary>
    /// Only the first added item is checked. While a run is active, choosing the person or shift
    /// tab leaves the buttons as they are, and ViewModeShiftPlans does its own check for the plan
    /// tab.
    /// </summary>
    private void TabControlRoot_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if(e.AddedItems.Count == 0) return;
        
        if(TabItemPersons == e.AddedItems[0] && !_calcRunning)
            ViewModePersons();
        else if (TabItemShifts == e.AddedItems[0] && !_calcRunning)
            ViewModeShifts();
        else if (TabItemShiftPlans ==  e.AddedItems[0])
            ViewModeShiftPlans();
    }
    
    private void PersonListChanged(object? _, EventArgs __)
    {
    }
    
    private void ShiftListChanged(object? _, EventArgs __)
    {
    }
    
    /// <summary>
    /// The notification can come from the calculation thread, so list changes are posted to the UI
    /// dispatcher. Reset, Replace and Move actions are ignored, which is why the reset handler
    /// clears and refills the list itself.
    /// </summary>
    private void ShiftPlansChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if(e is null) return;

        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems is null) break;
                    // Additions run at Background priority, so a burst of new plans gives way to
                    // input and rendering. The lambda enumerates e.NewItems later, when the
                    // dispatcher runs it.
                    _dispatcher.InvokeAsync(() =>
                    {
                        foreach (var newItem in e.NewItems)
                            ListViewShiftPlans.Items.Add(newItem);
                    },DispatcherPriority.Background);
                break;
            
            case NotifyCollectionChangedAction.Remove:
                if (e.OldItems is null) break;
                // Removals are posted at the dispatcher's default priority, not Background.
                _dispatcher.InvokeAsync(() =>
                {
                    foreach (var oldItem in e.OldItems)
                        ListViewShiftPlans.Items.Remove(oldItem);
                });
                break;
        }
    }
    
    /// <summary>
    /// Unlike plan notifications, this handler touches controls on the calling thread without going
    /// through the dispatcher.
    /// </summary>
    private void FilterListChanged(object? _, NotifyCollectionChangedEventArgs e)
    {
        if(e is null) return;

        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems is null) break;
                foreach (Filter filter in e.NewItems)
                {
                    // The indexer assignment replaces any map entry already stored for an equal
                    // filter.
                    _filters[filter] = new FilterElement(_appService, filter);
                    StackPanelFilterList.Children.Add(_filters[filter]);
                }
                break;
            
            case NotifyCollectionChangedAction.Remove:
                if (e.OldItems is null) break;
                // Each removed filter must have been added since the map was last cleared;
                // otherwise the indexer throws KeyNotFoundException.
                foreach (Filter filter in e.OldItems)
                {
                    StackPanelFilterList.Children.Remove(_filters[filter]);
                    _filters.Remove(filter);
                }
                break;
        }
    }

    /// <summary>
    /// ToList passes new lists holding the same Person and Shift objects to the loader, which
    /// receives the service too.
    /// </summary>
    private void LoadData()
    {
        var persons = _appService.PersonService.GetPersonList().ToList();
        var shifts = _appService.ShiftService.GetShiftList().ToList();
        LoadDataFromFile.LoadPersonShiftConnections(persons, shifts, _appService);
        
    }

    /// <summary>
    /// Disables all twelve tab buttons, and each mode method calls this before enabling its own
    /// four. The start/stop button is never touched here.
    /// </summary>
    private void DeactivateView()
    {
        ButtonAddPerson.IsEnabled = false;
        ButtonEditPerson.IsEnabled = false;
        ButtonDeletePerson.IsEnabled = false;
        ButtonAddShiftToPerson.IsEnabled = false;
        ButtonOpenShiftPlan.IsEnabled = false;
        ButtonSaveShiftPlans.IsEnabled = false;
        ButtonFilterShiftPlans.IsEnabled = false;
        ButtonResetAllFilters.IsEnabled = false;
        ButtonAddShift.IsEnabled = false;
        ButtonEditShift.IsEnabled = false;
        ButtonDeleteShift.IsEnabled = false;
        ButtonAddPersonToShift.IsEnabled = false;
    } 
    
    private void ViewModePersons()
    {
        DeactivateView();
        ButtonAddPerson.IsEnabled = true;
        ButtonEditPerson.IsEnabled = true;
        ButtonDeletePerson.IsEnabled = true;
        ButtonAddShiftToPerson.IsEnabled = true;
    }

    private void ViewModeShifts()
    {
        DeactivateView();
        ButtonAddShift.IsEnabled = true;
        ButtonEditShift.IsEnabled = true;
        ButtonDeleteShift.IsEnabled = true;
        ButtonAddPersonToShift.IsEnabled = true;
    }
    
    /// <summary>
    /// Returns early during a run, so the plan buttons stay disabled until the run ends.
    /// </summary>
    private void ViewModeShiftPlans()
    {
        if (_calcRunning) return;
        DeactivateView();
        ButtonOpenShiftPlan.IsEnabled = true;
        ButtonSaveShiftPlans.IsEnabled = true;
        ButtonFilterShiftPlans.IsEnabled = true;
        ButtonResetAllFilters.IsEnabled = true;
    }

    /// <summary>
    /// Only the four plan buttons change here, whatever tab is selected. A run that ends while the
    /// person tab is open therefore enables the plan buttons alongside the person buttons.
    /// </summary>
    private void ViewModeCalcRunning()
    {
        if (_calcRunning)
        {
            ButtonOpenShiftPlan.IsEnabled = false;
            ButtonSaveShiftPlans.IsEnabled = false;
            ButtonFilterShiftPlans.IsEnabled = false;
            ButtonResetAllFilters.IsEnabled = false;
        }
        else
        {
            ButtonOpenShiftPlan.IsEnabled = true;
            ButtonSaveShiftPlans.IsEnabled = true;
            ButtonFilterShiftPlans.IsEnabled = true;
            ButtonResetAllFilters.IsEnabled = true;
        }
    }
}
