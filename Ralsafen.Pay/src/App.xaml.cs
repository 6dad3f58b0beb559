/*
 * Keeps the app's display language in one static property. Setting it applies the culture to the
 * calling thread and the generated Strings resources, then swaps the merged XAML string dictionary
 * when the language differs from the stored one. At startup the language comes from the injected
 * ApplicationContext, falling back to "uk", and each LanguageChanged event reapplies it on the UI
 * thread.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using CommunityToolkit.Mvvm.DependencyInjection;
using Ralsafen.Payment.Core.Application.Context;
using Ralsafen.Pay.Properties;

namespace Ralsafen.Pay
{
    public partial class App : Application
    {
        private static ApplicationLanguage _currentLanguage = new ApplicationLanguage("uk");

        public static ApplicationLanguage CurrentLanguage
        {
            get => _currentLanguage;
            set
            {
                var language = value;
                var cultureInfo = ApplicationLanguage.GetCulture(language.Culture);
                Thread.CurrentThread.CurrentCulture = cultureInfo;
                Thread.CurrentThread.CurrentUICulture = cultureInfo;
                Strings.Culture = cultureInfo;

                // Culture is applied before this check, so re-setting an equal language still
                // refreshes thread cultures but skips the dictionary swap.
                if (language == _currentLanguage) return;

                var resourceDict = new ResourceDictionary
                {
                    Source = string.IsNullOrEmpty(language.Culture) || language.Culture == "uk"
                        ? new Uri("Resources/StringResources.xaml", UriKind.Relative)
                        : new Uri(
                            $"Resources/StringResources.{language.Culture}.xaml",
                            UriKind.Relative)
                };

                var dict = Current.Resources.MergedDictionaries
                    .FirstOrDefault(s => s.Source.OriginalString.StartsWith("Resources/StringResources"));
                if (dict != null)
                {
                    // Reinserting at the same index keeps the dictionary's lookup precedence among
                    // the other merged dictionaries.
                    int i = Current.Resources.MergedDictionaries.IndexOf(dict);
                    Current.Resources.MergedDictionaries.Remove(dict);
                    Current.Resources.MergedDictionaries.Insert(i, resourceDict);
                }
                else
                {
                    Current.Resources.MergedDictionaries.Add(resourceDict);
                }

                _currentLanguage = value;
            }
        }

        private readonly ApplicationContext _context;

        public App()
        {
            // The Ioc container must be configured before App is constructed, or this call throws.
            _context = Ioc.Default.GetRequiredService<ApplicationContext>();

            InitializeComponent();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            CurrentLanguage = new ApplicationLanguage(_context.Language??"uk");
            _context.LanguageChanged += _context_LanguageChanged;

            base.OnStartup(e);
        }

        private void _context_LanguageChanged(object sender, EventArgs e)
        {
            // Invoke runs synchronously, so the thread cultures are set on the UI thread rather
            // than the thread that raised the event.
            Current.Dispatcher.Invoke(() =>
            {
                CurrentLanguage = new ApplicationLanguage(_context.Language??"uk");
            });
        }
    }
}
