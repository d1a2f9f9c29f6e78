/*
 * Keeps this registration screen's labels and buttons in step with a DeviceRegistrationViewModel
 * taken from BindingContext. HookViewModel runs on Loaded and on every binding-context change; it
 * detaches from the previous view model before attaching to the new one and copying its texts.
 * Each property change recopies all texts, and a ShowManageDevicesLink change also calls
 * RefreshMacText. A manage-devices request opens device management and, when it closes, picks a
 * follow-up action on the view model.
 */
using zendeDex.ViewModels.Onboarding;
using zendeDex.ViewModels.Settings;

namespace zendeDex.Views.Maui;

public partial class DeviceRegistrationPageView : zendeDex.Ui.MacSafeContentView
{
    /// <summary>
    /// Remembers the hooked view model so its handlers can be detached later; null when
    /// BindingContext is another type.
    /// </summary>
    private DeviceRegistrationViewModel? _vm;

    public DeviceRegistrationPageView()
    {
        InitializeComponent();
        Loaded += (_, _) => HookViewModel();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        HookViewModel();
    }

    private void HookViewModel()
    {
        // Luôn re-unsubscribe guard trước khi gán mới, đề phòng cùng instance bị hook 2 lần
        // (ví dụ OnBindingContextChanged + Loaded cùng fire)
        if (_vm != null)
        {
            _vm.PropertyChanged -= OnViewModelPropertyChanged;
            _vm.ManageDevicesRequested -= OnManageDevicesRequested;
        }

        // Any other BindingContext type gives null here, so the view stays unhooked and keeps its
        // last texts.
        _vm = BindingContext as DeviceRegistrationViewModel;

        if (_vm == null) return;

        _vm.PropertyChanged += OnViewModelPropertyChanged;
        _vm.ManageDevicesRequested += OnManageDevicesRequested;
        ApplyViewModelTexts();
    }

    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        ApplyViewModelTexts();
        // Refresh macOS NSTextField text khi ShowManageDevicesLink đổi
        if (e.PropertyName == nameof(DeviceRegistrationViewModel.ShowManageDevicesLink))
            RefreshMacText();
    }

    private void OnManageDevicesRequested(object? sender, EventArgs e)
    {
        if (App.Navigation == null || _vm == null) return;

        // The callback reads _vm when it runs, so it acts on whichever view model is hooked when
        // the screen closes.
        App.Navigation.NavigateTo<ManageDevicesViewModel>(new ManageDevicesNavigationContext(
            FromRegistration: true,
            OnClosed: result =>
            {
                // Self-deactivation is checked first, so when both flags are true only
                // HandleSelfDeviceDeactivatedAsync runs, not the retry.
                if (result.CurrentDeviceDeactivated)
                {
                    // Thiết bị CHÍNH nó bị vô-hiệu-hoá.
                    _ = _vm.HandleSelfDeviceDeactivatedAsync();
                }
                else if (result.AnyDeviceDeactivated)
                {
                    // Thiết bị khác đã bị vô-hiệu-hoá → retry đăng ký tại chỗ.
                    _ = _vm.RetryRegistrationAsync();
                }
                // else: không đổi gì (cả 2 cờ false)
            }));
    }

    private void ApplyViewModelTexts()
    {
        if (_vm == null) return;

        TitleLabel.Text = _vm.Title;
        SubtitleLabel.Text = _vm.Subtitle;
        DeviceIdLabel.Text = _vm.DeviceIdLabel;
        MachineNameLabel.Text = _vm.MachineNameLabel;
        OsVersionLabel.Text = _vm.OsVersionLabel;
        HardwareHashLabel.Text = _vm.HardwareHashLabel;
        StoreSelectionLabel.Text = _vm.StoreSelectionLabel;
        StationTypeLabel.Text = _vm.StationTypeLabel;
        StatusMessageLabel.Text = _vm.StatusMessage;
        ManageDevicesButton.Text = _vm.ManageDevicesText;
        BackButton.Text = _vm.BackText;
        ContinueButton.Text = _vm.ContinueText;
    }
}
