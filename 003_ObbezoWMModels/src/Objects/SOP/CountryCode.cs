/*
 * Country code record with an ID, a code and a name. It maps to the SQLite table "CountryCode" and
 * serializes to JSON under the short keys "id", "c" and "n". Each setter raises PropertyChanged
 * only when the value actually changes, so bindings are not refreshed by repeated assignments.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Obbezo.WM.Models.Objects.SOP
{
    [Table("CountryCode")]
    public class CountryCode : INotifyPropertyChanged
    {
        private long countryCodeID;
        private string code;
        private string name;

        /// <summary>
        /// CountryCodeID is the table's primary key, so two rows sharing an ID collide in SQLite.
        /// </summary>
        [PrimaryKey]
        [JsonProperty("id")]
        public long CountryCodeID
        {
            get => countryCodeID;
            set
            {
                if (countryCodeID == value)
                    return;

                countryCodeID = value;
                RaisePropertyChanged();
            }
        }
        [JsonProperty("c")]
        public string Code
        {
            get => code;
            set
            {
                if (code == value)
                    return;

                code = value;
                RaisePropertyChanged();
            }
        }
        [JsonProperty("n")]
        public string Name
        {
            get => name;
            set
            {
                if (name == value)
                    return;

                name = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Keeps the event's delegate field, and so its subscribers, out of runtime serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName lets each setter call this without naming itself; nothing is raised
        /// when there are no subscribers.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
