/*
 * Rewrites two text meshes every frame from the local system clock. One shows a 12-hour time with
 * no AM/PM marker and no leading zero. The other shows the weekday, the month in capitals and a
 * two-digit day.
 */
using UnityEngine;

public class DroidClockBehavior : MonoBehaviour {

	private string month;
	private string dayOfWeek;
	private string day;
	private string time;

	[SerializeField] TextMesh clock;
	[SerializeField] TextMesh date;

	void Update() {
		System.DateTime curDateTime = System.DateTime.Now;
		
        switch(curDateTime.Month)
		{
			case 1:
				month = "JANUARY";
				break;
			case 2:
				month = "FEBRUARY";
				break;
				case 3:
				month = "MARCH";
				break;
			case 4:
				month = "APRIL";
				break;
			case 5:
				month = "MAY";
				break;
			case 6:
				month = "JUNE";
				break;
				case 7:
				month = "JULY";
				break;
			case 8:
				month = "AUGUST";
				break;
			case 9:
				month = "SEPTEMBER";
				break;
			case 10:
				month = "OCTOBER";
				break;
			case 11:
				month = "NOVEMBER";
				break;
			case 12:
				month = "DECEMBER";
				break;
			default:
				break;
		}

		switch(curDateTime.DayOfWeek)
		{
			case System.DayOfWeek.Sunday:
				dayOfWeek = "SUNDAY";
				break;
			case System.DayOfWeek.Monday:
				dayOfWeek = "MONDAY";
				break;
			case System.DayOfWeek.Tuesday:
				dayOfWeek = "TUESDAY";
				break;
				case System.DayOfWeek.Wednesday:
				dayOfWeek = "WEDNESDAY";
				break;
			case System.DayOfWeek.Thursday:
				dayOfWeek = "THURSDAY";
				break;
			case System.DayOfWeek.Friday:
				dayOfWeek = "FRIDAY";
				break;
			case System.DayOfWeek.Saturday:
				dayOfWeek = "SATURDAY";
				break;
			default:
				break;
		}

		// "dd" always gives two digits, so the 5th shows as 05.
		day = curDateTime.ToString("dd");
		// Invariant culture fixes the shape to forms such as "09:05 PM", so the last three
		// characters are always the space and the marker.
		time = curDateTime.ToString("hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);

		// gets rid of the "PM" and/or "AM" string in the clock
		time = time.Substring(0, time.Length - 3);

		// Gets rid of the first index if it has a 0
		if(time[0] == '0')
		{
			// For example "09:05" becomes "9:05", while "12:30" keeps both digits.
			time = time.Substring(1);
		}
	
		clock.text = time;
		date.text = dayOfWeek + ", " + month +  " " + day;
	}
}
