/*
 * Dialog for editing a sample period: the constructor labels its controls from the language table
 * and gives the starting period and the language to the InputValidator bound as the panel's data
 * context. OK parses a valid entry as a TimeSpan, sends it to every registered observer as a
 * prefixed string, then closes; an invalid entry leaves the window open.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Velnoza.QuickLoop.UI
{
	/// <summary>
	/// Interaction logic for SamplePeriodWin.xaml
	/// </summary>
	public partial class SamplePeriodWin : Window
	{

		Dictionary<int, string> language;
		List<IObserver> observers = new List<IObserver>();

        InputValidator inputValidator;

        public SamplePeriodWin(Dictionary<int, string> language, string samplePeriod)
		{
			this.language = language;

			InitializeComponent();

			buttonOk.Content = language[6000];
			buttonCancel.Content = language[6200];
			decSymLabel.Content = language[6300];
			this.Title = language[6400];
			
			inputValidator = (InputValidator)wrapPanel.DataContext;
			inputValidator.samplePeriodTime = samplePeriod;  
			inputValidator.setLanguage(language);
		}

		public void AddObserver(Object observer)
        {
            observers.Add((IObserver)observer);
        }

		public void NotifyObservers(object o)
        {
            foreach (IObserver observer in observers)
            {
                observer.Update(o);
            }
        }

		private void buttonOk_Click(object sender, RoutedEventArgs e)
		{
			
			if(inputValidator.getIsValid() == true)
			{
				TimeSpan sampling_period = TimeSpan.Parse(sampleBox.Text);

				// Example: "1.02:03:04" is sent as "NewSamplePeriod01.02:03:04", since dd pads
				// days to two digits.
				this.NotifyObservers("NewSamplePeriod" + sampling_period.ToString(@"dd\.hh\:mm\:ss"));
				this.Close();
			}
		}

		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
