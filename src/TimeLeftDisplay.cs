/*
 * Shows a countdown to a UTC end time using the two largest units that apply: weeks and days, days
 * and hours, hours and minutes, minutes and seconds, or seconds alone. After each update it sleeps
 * in real time until the smallest shown unit is about to change. SetEndTime stores the time and
 * restarts the coroutine. Enabling the object or regaining application focus restarts it with the
 * stored time.
 */
using System;
using System.Collections;
using UnityEngine;
using LANNOLIX.Localization;

public class TimeLeftDisplay : MonoBehaviour
{
    private const int SecondsInAMinute = 60;
    private const int SecondsInAHour = 3600;
    private const int SecondsInADay = 86400;

    public LocText timeLeftText;

    private DateTime endTime;
    private Coroutine updateCoroutine;

    private void OnEnable()
    {
        SetEndTime(endTime);
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus && gameObject.activeInHierarchy)
            SetEndTime(endTime);
    }

    public void SetEndTime(DateTime endTime)
    {
        // DateTime.MinValue serves as "unset", so OnEnable before any real end time has been given
        // does nothing.
        if (endTime == DateTime.MinValue)
            return;

        this.endTime = endTime;
        // The time is stored even while inactive, so OnEnable can start the countdown later.
        if (gameObject.activeInHierarchy)
        {
            if (updateCoroutine != null)
            {
                StopCoroutine(updateCoroutine);
                updateCoroutine = null;
            }

            updateCoroutine = StartCoroutine(UpdateText());
        }
    }

    /// <summary>
    /// Recomputes the remaining time at the top of each pass. For example, 9 days 5 h gives 1 week
    /// and 2 days. Once the end is reached, it shows zero seconds.
    /// </summary>
    private IEnumerator UpdateText()
    {
        var timeLeft = endTime - DateTime.UtcNow;
        while (timeLeft.Ticks > 0)
        {
            timeLeft = endTime - DateTime.UtcNow;
            var weeksLeft = timeLeft.Days / 7;
            var daysLeft = timeLeft.Days % 7;

            if (weeksLeft > 0)
            {
                timeLeftText.SetTextByIDFormat("global_countdown_timer_wd", weeksLeft, daysLeft);
                // Sleeps for the fractional part of the current day. For example, 9.25 days
                // remaining gives 0.25 × 86400 = 21600 s, after which the day count drops.
                yield return new WaitForSecondsRealtime((float)(timeLeft.TotalDays - (int)timeLeft.TotalDays) * SecondsInADay);
            }
            else
            {
                var hoursLeft = timeLeft.Hours;
                if (daysLeft > 0)
                {
                    timeLeftText.SetTextByIDFormat("global_countdown_timer_dh", daysLeft, hoursLeft);
                    // Sleeps for the fractional hour, in seconds, until the hour count drops.
                    yield return new WaitForSecondsRealtime((float)(timeLeft.TotalHours - (int)timeLeft.TotalHours) * SecondsInAHour);
                }
                else
                {
                    var minutesLeft = timeLeft.Minutes;
                    if (hoursLeft > 0)
                    {
                        timeLeftText.SetTextByIDFormat("global_countdown_timer_hm", hoursLeft, minutesLeft);
                        // Sleeps for the fractional minute, in seconds, until the minute count
                        // drops.
                        yield return new WaitForSecondsRealtime((float)(timeLeft.TotalMinutes - (int)timeLeft.TotalMinutes) * SecondsInAMinute);
                    }
                    else
                    {
                        var secondsLeft = timeLeft.Seconds;
                        if (minutesLeft > 0)
                        {
                            timeLeftText.SetTextByIDFormat("global_countdown_timer_ms", minutesLeft, secondsLeft);
                            // Sleeps until the next whole second.
                            yield return new WaitForSecondsRealtime((float)(timeLeft.TotalSeconds - (int)timeLeft.TotalSeconds));
                        }
                        else
                        {
                            timeLeftText.SetTextByIDFormat("global_countdown_timer_s", secondsLeft);
                            yield return new WaitForSecondsRealtime((float)(timeLeft.TotalSeconds - (int)timeLeft.TotalSeconds));
                        }
                    }
                }
            }
        }

        timeLeftText.SetTextByIDFormat("global_countdown_timer_s", 0);
    }
}
