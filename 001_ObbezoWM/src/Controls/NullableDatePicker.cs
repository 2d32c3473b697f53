/*
 * DatePicker that exposes a nullable date with two-way binding and shows a placeholder format
 * while that value is null. Setting Date copies it into NullableDate, with sentinel dates mapped
 * to null. Setting NullableDate runs UpdateDate, which either restores the saved format and copies
 * the value into Date, or saves the current format and swaps in NullFormat.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Obbezo.WM.Controls
{
	public class NullableDatePicker : DatePicker
	{
		string _oldFormat;
		static readonly DateTime _nullDate = new DateTime(1900, 1, 1);
		static readonly DateTime _minDate = DateTime.MinValue;
		static readonly DateTime _sqlMinDate = new DateTime(1752, 1, 1);

		public NullableDatePicker()
		{
		}

		public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(NullableDatePicker), null, BindingMode.TwoWay, null, PropChanged);

		private string _nullFormat = "Pick...";

		public DateTime? NullableDate
		{
			get { return (DateTime?)GetValue(NullableDateProperty); }
			set
			{
				// Returning early on equal values stops Date and NullableDate from updating each
				// other in a loop.
				if (NullableDate == value)
					return;

				SetValue(NullableDateProperty, value);
				OnPropertyChanged(nameof(NullableDate));
			}
		}

		public string NullFormat
		{
			get { return _nullFormat; }
			set
			{
				if (string.Equals(_nullFormat, value, StringComparison.Ordinal))
					return;

				_nullFormat = value;
				OnPropertyChanged(nameof(NullFormat));
			}
		}

		void UpdateDate()
		{
			if (NullableDate != null)
			{
				if (!IsNullDate(NullableDate.Value))
				{
					if (_oldFormat != null)
					{
						Format = _oldFormat;
					}
					Date = NullableDate.Value;
					return;
				}
			}

			// The real format is saved only once, so repeated null updates do not overwrite it
			// with NullFormat.
			if (Format != NullFormat)
			{
				_oldFormat = Format;
			}
			Format = NullFormat;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			UpdateDate();
		}

		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// For example, picking 1900-01-01 sets NullableDate to null, and UpdateDate then shows
			// NullFormat.
			if (propertyName == nameof(Date))
				NullableDate = IsNullDate(Date) ? null : Date;

			if (propertyName == nameof(NullableDate))
				UpdateDate();
		}

		bool IsNullDate(DateTime date)
		{
			return date == _minDate
				|| date == _nullDate
				|| date == _sqlMinDate;
		}

		private static void PropChanged(BindableObject bindable, object oldVal, object newVal)
		{
			(bindable as NullableDatePicker).NullableDate = newVal == null ? null : (DateTime?)newVal;
		}
	}
}
