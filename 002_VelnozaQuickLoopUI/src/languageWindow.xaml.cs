/*
 * Shows a dialog that lists every language the handler reports as a radio button, checks the one
 * that equals the handler's current language, and on OK passes the first checked button's content
 * to each registered observer before closing. The title and cancel-button texts come from the
 * handler's current dictionary at construction, so that dictionary must already be loaded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Velnoza.QuickLoop.UI {
    /// <summary>
    /// Interaction logic for languageWindow.xaml
    /// </summary>
    public partial class LanguageWindow : Window {

        private List<IObserver> observers = new List<IObserver>();
        private LanguageHandler languageHandler;
        private Dictionary<int, String> currentLanguage;

        public LanguageWindow(LanguageHandler languageHandler) {
            InitializeComponent();
            this.languageHandler = languageHandler;
            currentLanguage = languageHandler.CurrentLanguageDictionary;
            this.Title = currentLanguage[4000];
            cancelButton.Content = currentLanguage[3600];
            LanguageLoader();
        }

        private void LanguageLoader() {
            foreach (String s in languageHandler.GetAvailableLanguages()) {
                RadioButton rb = new RadioButton();
                rb.Content = s;
                if (s.Equals(languageHandler.CurrentLanguage)) {
                    rb.IsChecked = true;
                }
                languageMenu.Items.Add(rb);
            }
        }

        public void AddObserver(Object observer) {
            observers.Add((IObserver) observer);
        }

        public void NotifyObservers(Object o) {
            foreach (IObserver o2 in observers) {
                o2.Update(o);
            }
        }

        private void okButtonClicked(object sender, EventArgs e) {
            // Observers receive the content string, not the button. Only the first checked button
            // is reported. If none is checked, nothing is sent, but the window still closes.
            foreach (RadioButton rb in languageMenu.Items) {
                if ((bool)rb.IsChecked) {
                    NotifyObservers(rb.Content);
                    break;
                }
            }
            this.Close();
        }

        private void cancelButtonClicked(object sender, EventArgs e) {
            this.Close();
        }

    }
}
