/*
 * Holds text settings for sampling and array parsing and checks each value in its property setter,
 * raising PropertyChanged only when a value is accepted. A rejected value is signalled by an
 * exception from the setter, which is an ArgumentException, ApplicationException or
 * FormatException depending on the property. The advanced setters also keep one validity flag
 * each, which advancedValid combines, while setLanguage swaps the default English error texts for
 * localized ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Velnoza.QuickLoop.UI
{
    public class InputValidator : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Default period of 30 seconds in the exact days.hours:minutes:seconds form the
        /// samplePeriodTime setter requires.
        /// </summary>
        private string _samplePeriodTime = "00.00:00:30";
        #region Standard(YYYY:MM:dd) Properties getters and setters
        private string _firstSampleAt = "00:00:00";
        private string offset = "00:00:00";
        #endregion

        #region Advanced Property variables
        private string _decimalSymbol = ".";
        private string _arrayLimit = "1";
        private string _arrayBoundChar = ".";
        private string _arrayBoundCharIndex = "1";
        #endregion

        #region Error handling Message variables
        string standardError = "Field must be on the form hours:minutes:seconds(xx:xx:xx)";
        string emptyError = "Empty field not valid!";

        string numerError = "Only numeric values allowed!";
        string decError = "Only \".\" and \",\" valid";
        string arrayError = "Only numeric values between 1-10 valid";
        string arrayBoundError = "Not valid";
        string arrayBoundIndexError = "Not valid";

        string errorMessage = "";
        #endregion

        #region valid properties

        bool isValid = true;

        bool decIsValid = true;
        bool arrayIsValid = true;
        bool arrayBoundValid = true;
        bool arrayBoundIndexValid = true;
        #endregion
        #region language
        Dictionary<int, string> language;
        /// <summary>
        /// Reads keys 2000, 2100, 2200, 3900, 3910 and 3920 with the indexer; a missing key throws
        /// KeyNotFoundException after the earlier messages have already been replaced.
        /// </summary>
        public void setLanguage(Dictionary<int, string> language)
        {
            this.language = language;

            standardError = language[2000];
            emptyError = language[2100];

            numerError = language[2200];
            decError = language[3900];
            arrayError = language[3910];
            arrayBoundError = language[3920];
        }
        #endregion

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            
            PropertyChanged(this,e);
        }

        #region getters
        public bool getIsValid()
        {
            
            return isValid;
        }

        /// <summary>
        /// errorMessage is only set when samplePeriodTime rejects a value; the other setters throw
        /// without touching it.
        /// </summary>
        public string getMessage()
        {
           return errorMessage;
        }

        /// <summary>
        /// True only while the last value given to each of the four advanced properties was
        /// accepted.
        /// </summary>
        public bool advancedValid(){
            return 
                decIsValid && 
                arrayIsValid &&
                arrayBoundValid && 
                arrayBoundIndexValid;
        }
        #endregion

        #region Advanced Property getters and setters
        public string decimalSymbol
        {
            get
            {
                return _decimalSymbol;
            }
            set
            {
                // The value is stored before the check, so a rejected symbol such as ";" stays in
                // the field and the getter returns it while decIsValid is false.
                _decimalSymbol = value;
                if (_decimalSymbol != "." && _decimalSymbol != ",")
                {

                    decIsValid = false;
                    throw new ArgumentException(decError);
                }

                decIsValid = true;
                OnPropertyChanged(new PropertyChangedEventArgs("decimalSymbol"));
            }
        }

        public string arrayLimit
        {
            get
            {
                return _arrayLimit;
            }
            set
            {
                // The value is also stored before validation, so a rejected limit remains readable
                // through the getter.
                _arrayLimit = value;
                // Accepts 1 to 10 inclusive, e.g. "10" passes and "11" throws. Non-numeric text
                // is rejected the same way.
                if(!int.TryParse(_arrayLimit, out int limit) || limit < 1 || limit > 10)
                {
                    arrayIsValid = false;
                    throw new ArgumentException(arrayError);
                }
                
                arrayIsValid = true;
                OnPropertyChanged(new PropertyChangedEventArgs("arrayLimit"));
            }
        }
        public string arrayBoundChar
        {
            get
            {
                return  _arrayBoundChar;
            }
            set
            {
                // No check is made here: any string is accepted, the flag is set true and the
                // change is announced.
                _arrayBoundChar = value;

                    arrayBoundValid = true;
                    OnPropertyChanged(new PropertyChangedEventArgs("arrayBoundChar"));
                
            }
        }
        public string arrayBoundCharIndex
        {
            get
            {
                return _arrayBoundCharIndex;
            }
            set
            {
                _arrayBoundCharIndex = value;
                // This catch also catches the range exception thrown above. Non-numeric and
                // out-of-range input both end as the same ApplicationException and both clear the
                // flag. Accepted range is 0 to 3.
                try
                {
                    if (int.Parse(_arrayBoundCharIndex) < 0 || int.Parse(_arrayBoundCharIndex) > 3)
                    {
                        arrayBoundIndexValid = false;
                        throw new ApplicationException(arrayBoundIndexError);
                    }

                    arrayBoundIndexValid = true;
                }
                catch
                {
                    arrayBoundIndexValid = false;
                    throw new ApplicationException(arrayBoundIndexError);
                }
                // Reached only when the index passed, so rejected values raise no PropertyChanged.
                OnPropertyChanged(new PropertyChangedEventArgs("arrayBoundCharIndex"));
            }
        }
        #endregion

        #region Main Property Getters And Setters
        
        public string samplePeriodTime
        {
            get 
            { 
                return _samplePeriodTime; 
            }
            set 
            { 
                TimeSpan ts;
                // Requires the exact form days.hours:minutes:seconds, e.g. "01.12:00:00" is one
                // day and twelve hours, while "00:00:30" without the day part is rejected. Unlike
                // the advanced setters, the field keeps its old value on failure.
                if (TimeSpan.TryParseExact(value, @"dd\.hh\:mm\:ss",null, out ts))
                {
                    _samplePeriodTime = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("samplePeriodTime"));
                }
                else
                {
                    errorMessage = standardError;
                    throw new ApplicationException(errorMessage);
                }
                
            }
        }
        public string FirstSampleAt
        {
            get
            {
                return _firstSampleAt;
            }
            set
            {
                DateTime provideddate;
                // Any string DateTime.TryParse accepts under the current culture passes, e.g. a
                // bare time like "06:30:00"; the original text is kept, not the parsed value.
                if (DateTime.TryParse(value, out provideddate))
                {
                    _firstSampleAt = value;
                    
                }
                else
                {
                    
                    // Throws FormatException rather than the ApplicationException used by
                    // samplePeriodTime, with the same message.
                    throw new FormatException(standardError);
                }
                OnPropertyChanged(new PropertyChangedEventArgs("FirstSampleAt"));
            }
        }
        public string Offset
        {
            get
            {
                return offset;
            }
            set
            {
                TimeSpan ts;
                // Uses the general TimeSpan.TryParse, so looser forms pass than for
                // samplePeriodTime, e.g. "1:30" is one and a half hours and "2" is two days; the
                // text is stored as typed.
                if (TimeSpan.TryParse(value, out ts))
                {
                    offset = value;
                }
                else
                {
                   
                    throw new FormatException(standardError);
                }
                OnPropertyChanged(new PropertyChangedEventArgs("Offset"));
            }
        }
        
        
        
        #endregion


    }
}
