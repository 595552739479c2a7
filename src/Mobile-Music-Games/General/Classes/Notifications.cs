/*
 * When TunerGUI.notification is set, replaces all local notifications with a reminder seven days
 * out. It also schedules a second reminder during the first three days counted from a first-use
 * day of year, which is stored in PlayerPrefs.
 */
using System;
using UnityEngine;

public class Notifications : MonoBehaviour
{
	public static void Init()
	{
		if (TunerGUI.notification)
		{
			NotificationServices.ClearLocalNotifications();

			NotificationServices.CancelAllLocalNotifications();

			// Notification in 7 days
			LocalNotification _l = new LocalNotification();
			_l.fireDate = DateTime.Now.AddDays(7);
			_l.alertBody = Localization.Get("local7Days");
			NotificationServices.ScheduleLocalNotification(_l);

			int _d = PlayerPrefs.GetInt("DaysAfterFirst", 0);
			int _n = DateTime.Now.DayOfYear;
			if (_d == 0)
			{
				PlayerPrefs.SetInt("DaysAfterFirst", _n);
				_d = _n;
			}

			// Example: first day 100, today 101, difference 1, so the reminder fires in 2 days, on
			// day 103. Across a year boundary the difference goes negative and this is skipped.
			if (_n - _d >= 0 && _n - _d < 3)
			{
				// Notification in 3 days
				_l = new LocalNotification();
				_l.fireDate = DateTime.Now.AddDays(3 - (_n - _d));
				_l.alertBody = Localization.Get("local3Days");
				NotificationServices.ScheduleLocalNotification(_l);
			}
		}
	}
}
