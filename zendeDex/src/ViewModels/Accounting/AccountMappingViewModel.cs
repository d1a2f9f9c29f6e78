/*
 * Loads a company's account mappings into an editable collection and saves the whole collection
 * back through the mapping service. The _loaded flag links the two steps: it becomes true only
 * after a load completes, and SaveAsync writes nothing until then, so a failed or unfinished load
 * cannot overwrite the stored mappings with an empty list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using zendeDex.Models.Accounting;
using zendeDex.Services.Accounting;

namespace zendeDex.ViewModels.Accounting;

public sealed class AccountMappingViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly IAccountMappingService _service;
    private readonly Action _close;
    private string _statusMessage = string.Empty;
    private bool _loaded;

    public AccountMappingViewModel(Guid companyId, IAccountMappingService service, Action close)
    {
        _companyId = companyId;
        _service = service;
        _close = close;
        Mappings = new ObservableCollection<AccountMapping>();
        SaveCommand = new AsyncRelayCommand(SaveAsync);
        CloseCommand = new RelayCommand(_close);
        // The load is started without being awaited, so the list may still be empty when the view
        // first shows; a failed load is shown in the status and keeps the save from running.
        LoadAsync();
    }

    public ObservableCollection<AccountMapping> Mappings { get; }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public System.Windows.Input.ICommand SaveCommand { get; }

    public System.Windows.Input.ICommand CloseCommand { get; }

    private async Task LoadAsync()
    {
        try
        {
            // The collection is filled only after the service has returned, and _loaded is set
            // only after every mapping has been added.
            var mappings = await _service.GetMappingsAsync(_companyId);
            Mappings.Clear();
            foreach (var mapping in mappings)
            {
                Mappings.Add(mapping);
            }
            _loaded = true;
        }
        catch (Exception ex)
        {
            StatusMessage = "Account mappings could not be loaded: " + ex.Message;
        }
    }

    private async Task SaveAsync()
    {
        if (!_loaded)
        {
            StatusMessage = "Account mappings are not loaded; nothing was saved.";
            return;
        }
        // ToList passes a separate list, so adding or removing entries in the collection
        // afterwards does not change what the service received.
        await _service.SaveMappingsAsync(_companyId, Mappings.ToList());
        StatusMessage = "Account mappings saved.";
    }
}
