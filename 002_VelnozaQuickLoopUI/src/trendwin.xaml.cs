/*
 * Dialog for a trend's settings. The constructor fills all texts from the language dictionary,
 * shows the passed first-sample and offset values, and selects the trend type by index. Apply and
 * OK send three prefixed strings to observers. The selected trend type decides which of the two
 * text boxes can be edited.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents; 

namespace Velnoza.QuickLoop.UI {
    /// <summary>
    /// Interaction logic for trendWin.xaml
    /// </summary>
    public partial class TrendWin : Window {
        private List<IObserver> observers = new List<IObserver>();
        private Dictionary<int, String> language;

        

        public TrendWin(Dictionary<int, String> language, int trendType, String title, String firstSampleAt, String offset) {
            this.language = language;
            InitializeComponent();
            buttonApply.Content = language[6100];
            buttonOk.Content = language[6000];
            buttonCancel.Content = language[6200];

            decSymLabel.Content = language[8300];

            this.Title = language[8100] + " ("+title+")";
            this.groupBox1.Header = language[8000];
            this.textBlock1.Text = language[8200];

            this.GroupBoxFirstSample.Header = language[8400];
            this.FirstSamplelAtabel.Text = language[8500];
            this.FirstSampleAtTextBox.Text = firstSampleAt;
           

            this.gbOffset.Header = language[8600];
            this.txtOffsetLabel.Text = language[8700];
            this.txtOffset.Text = offset;

            this.TrendSelecter.SelectedIndex = trendType;
            // The handler is called directly so the enabled states are applied even when setting
            // SelectedIndex raised no change, for example when the index already had that value.
            this.TrendSelecter_SelectionChanged(this, null);


        }

        public void addObserver(Object o) {
            observers.Add((IObserver)o);
        }

        public void notifyObservers(Object o) {
            foreach (IObserver o2 in observers) {
                o2.Update(o);
            }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e) {
            this.ApplySettings();
            this.Close();
        }

        private void buttonApply_Click(object sender, RoutedEventArgs e) {
            this.ApplySettings();
        }

        private void ApplySettings() {
            // Observers receive three plain strings in this order: the selected item's content
            // after "TrendType", the first-sample text after "NEWFIRSTSAMPLE", and the offset text
            // after "Offset". An offset of 5 sends "Offset5". The text is sent as typed.
            notifyObservers("TrendType" + ((ComboBoxItem)this.TrendSelecter.SelectedItem).Content.ToString());
            notifyObservers("NEWFIRSTSAMPLE" + this.FirstSampleAtTextBox.Text);
            notifyObservers("Offset" + this.txtOffset.Text);
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void TrendSelecter_SelectionChanged(object sender, SelectionChangedEventArgs e) {

            // The handler can fire during InitializeComponent before both text boxes are assigned,
            // so it returns until both exist.
            if ((FirstSampleAtTextBox == null) || (txtOffset == null))
            {
                return;
            }

            // Index 0 disables both boxes, 1 enables only first-sample, 2 enables only offset, and
            // 3 enables both. Any other index leaves them as they were.
            switch (TrendSelecter.SelectedIndex) {
                case 0:
                    {
                        FirstSampleAtTextBox.IsEnabled = false;
                        txtOffset.IsEnabled = false;
                        break;
                    }
                case 1:
                    {
                        FirstSampleAtTextBox.IsEnabled = true;
                        txtOffset.IsEnabled = false;
                        break;
                    }
                case 2:
                    {
                        FirstSampleAtTextBox.IsEnabled = false;
                        txtOffset.IsEnabled = true;
                        break;
                    }
                case 3:
                    {
                        FirstSampleAtTextBox.IsEnabled = true;
                        txtOffset.IsEnabled = true;
                        break;
                    }
            }
        }
    }
}
