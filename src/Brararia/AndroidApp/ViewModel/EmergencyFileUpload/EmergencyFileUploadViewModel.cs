/*
 * Exposes the emergency file upload panel of an online page: status text, visibility, and close
 * button text and visibility. It re-raises every PropertyChanged notice from the page's
 * EmergencyFileUploadModel under the same name. A command always allowed to run hides the panel.
 */
using Android.App;
using Android.Content;
using AndroidX.AppCompat.App;
using EldeNo;
using EldeNo.Model;
using EldeNo.Tools;
using EldeNo.ComplexDataTypes;
using System;
using System.ComponentModel;

namespace Brararia.AndroidApp.ViewModel.EmergencyFileUpload;

public class EmergencyFileUploadViewModel : AndroidBaseViewModel
{
    #region Private Members
    OnlinePageModel _model;
    #endregion

    /// <summary>
    /// Accepts a BaseModel but casts it to OnlinePageModel, so any other model type throws an
    /// InvalidCastException here.
    /// </summary>
    public EmergencyFileUploadViewModel(BaseModel model) : this((OnlinePageModel)model)
    {
    }

    #region Public Properties

    public string UploadStatusText => _model.EmergencyFileUploadModel.UploadStatusText;

    public bool EmergencyFileUploadIsVisible => _model.EmergencyFileUploadModel.EmergencyFileUploadIsVisible;

    public string EmergencyFileUploadGridViewCloseButtonText => _model.EmergencyFileUploadModel.EmergencyFileUploadGridViewCloseButtonText;
    public string EmergencyFileUploadGridViewWindowText => _model.EmergencyFileUploadModel.EmergencyFileUploadGridViewWindowText;
    public bool EmergencyFileUploadGridViewCloseButtonVisibility => _model.EmergencyFileUploadModel.EmergencyFileUploadGridViewCloseButtonVisibility;

    #endregion

    #region Commands

    public BrarariaRelayCommand HideUploadViewRequest { get; }

    #endregion

    public EmergencyFileUploadViewModel(OnlinePageModel model) : base(model)
    {
        _model = model;

        HideUploadViewRequest = new BrarariaRelayCommand(
                            execute: new Action<object>(ExecuteHideUploadViewCommand),
                            canExecute: parms => true,
                            canExecuteChangedRaiseCommand: true);
    }

    #region Event Handlers

    /// <summary>
    /// Property names are forwarded unchanged, so a view model property only refreshes if it has
    /// the same name as the model property that changed.
    /// </summary>
    private void _model_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        NotifyPropertyChanged(e.PropertyName);
    }

    #endregion

    #region Command Methods

    private void ExecuteHideUploadViewCommand(object parms)
    {
        _model.EmergencyFileUploadModel.HideView();
    }

    #endregion

    /// <summary>
    /// Subscribe and Unsubscribe must reach the same EmergencyFileUploadModel instance; otherwise
    /// the handler stays attached to the old one.
    /// </summary>
    protected override void Subscribe()
    {
        base.Subscribe();
        _model.EmergencyFileUploadModel.PropertyChanged += _model_PropertyChanged;
    }

    protected override void Unsubscribe()
    {
        base.Unsubscribe();
        _model.EmergencyFileUploadModel.PropertyChanged -= _model_PropertyChanged;
    }

}
