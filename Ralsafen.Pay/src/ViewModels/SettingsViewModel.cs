/*
 * Edits the application's server host and language. Data annotations on the host field drive
 * validation. Load reads the stored settings into the fields and then clears errors, so freshly
 * loaded values show none. Save validates every property and stops on any error. It then persists
 * the host and the language culture and hands the reloaded settings to the application context.
 * When the context reports no devices, it navigates to the devices view.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Ralsafen.Pay.Services.Navigator;
using Ralsafen.Pay.Views;
using Ralsafen.Payment.Core.Application.Context;
using Ralsafen.Payment.Core.Application.Modules.Settings;
using Ralsafen.Payment.Data.Entities;
using System.ComponentModel.DataAnnotations;

namespace Ralsafen.Pay.ViewModels
{
    public partial class SettingsViewModel : ObservableValidator
    {
        private readonly ISettingQueryService _queryService;
        private readonly ISettingsCommandService _commandService;
        private readonly ApplicationContext _context;
        private readonly RootNavigatorService _navigatorService;

        /// <summary>
        /// Must be present and in URL form; these attributes are checked by ValidateAllProperties
        /// in Save.
        /// </summary>
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        [Url]
        [Required]
        private string? _host;

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private ApplicationLanguage? _selectedLanguage;

        public List<ApplicationLanguage> Languages { get; } = ApplicationLanguage.GetItems().ToList();

        public SettingsViewModel(ISettingQueryService queryService, ISettingsCommandService commandService, ApplicationContext context, RootNavigatorService navigatorService)
        {
            _queryService = queryService;
            _commandService = commandService;
            _context = context;
            _navigatorService = navigatorService;
        }

        [RelayCommand]
        private async Task Load()
        {
            var settings = await _queryService.GetAsync();
            Host = settings.Host?.ToString();
            // A null or empty stored language leaves no language selected.
            SelectedLanguage = !string.IsNullOrEmpty(settings.Language) ? new ApplicationLanguage(settings.Language) : null;
            ClearErrors();
        }

        [RelayCommand]
        private async Task Save()
        {
            // Проверка на валидность.
            ValidateAllProperties();

            // Если неуспешно, просто отменяем операцию.
            if (HasErrors)
            {
                return;
            }

            // With no language selected, a null culture is passed.
            await _commandService.SaveSettingsAsync(Host, SelectedLanguage?.Culture);

            // Обновляем конфигурацию в контексте приложения.
            _context.SetConfiguration(await _queryService.GetAsync());

            // The check runs only after the context has received the reloaded settings.
            if (!_context.HasDevices)
            {
                _navigatorService.Navigate(typeof(DevicesView));
            }
        }
    }
}
