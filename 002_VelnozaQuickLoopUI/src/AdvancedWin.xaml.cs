using System;
using System.Collections.Generic;
using System.Windows;

namespace Velnoza.QuickLoop.UI
{
    /// <summary>
    /// Edits a project's advanced settings. OK sends its observers the eight settings, in the
    /// order they came in: decimal symbol, array limit, array boundary character and index,
    /// threads, timeout, and the two OPC flags.
    /// </summary>
    public partial class AdvancedWin : Window
    {
        private readonly List<IObserver> observers = new List<IObserver>();
        private readonly InputValidator inputValidator;
        private readonly string title;

        public AdvancedWin(string[] settings, string title)
        {
            this.title = title;
            InitializeComponent();

            // The validator raises PropertyChanged without a null check, so it needs a handler
            // before the bindings attach theirs.
            inputValidator = (InputValidator)settingsGrid.DataContext;
            inputValidator.PropertyChanged += (sender, e) => { };
            inputValidator.decimalSymbol = settings[0];
            inputValidator.arrayLimit = settings[1];
            inputValidator.arrayBoundChar = settings[2];
            inputValidator.arrayBoundCharIndex = settings[3];
            threadsBox.Text = settings[4];
            timeoutBox.Text = settings[5];
            disableAutomaticSubscriptionsCheck.IsChecked = bool.TryParse(settings[6], out bool disableSubscriptions) && disableSubscriptions;
            disableAsynchronousReadsCheck.IsChecked = bool.TryParse(settings[7], out bool disableAsynchronous) && disableAsynchronous;
        }

        public void setLanguage(Dictionary<int, string> language)
        {
            inputValidator.setLanguage(language);
            Title = language[3000] + " (" + title + ")";
            decimalSymbolLabel.Content = language[3001];
            arrayLimitLabel.Content = language[3002];
            arrayBoundCharLabel.Content = language[3003];
            arrayBoundCharIndexLabel.Content = language[3004];
            threadsLabel.Content = language[3005];
            timeoutLabel.Content = language[3006];
            disableAutomaticSubscriptionsCheck.Content = language[3007];
            disableAsynchronousReadsCheck.Content = language[3008];
            buttonOk.Content = language[6000];
            buttonCancel.Content = language[6200];
        }

        public void addObserver(Object observer)
        {
            observers.Add((IObserver)observer);
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Threads and timeout must be whole numbers; the validator checks the other four.
            if (!inputValidator.advancedValid() || !int.TryParse(threadsBox.Text, out _) || !int.TryParse(timeoutBox.Text, out _))
            {
                return;
            }

            string[] settings =
            {
                inputValidator.decimalSymbol,
                inputValidator.arrayLimit,
                inputValidator.arrayBoundChar,
                inputValidator.arrayBoundCharIndex,
                threadsBox.Text,
                timeoutBox.Text,
                disableAutomaticSubscriptionsCheck.IsChecked.ToString(),
                disableAsynchronousReadsCheck.IsChecked.ToString(),
            };
            foreach (IObserver observer in observers)
            {
                observer.Update(settings);
            }
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
