/*
 * Splits a count of seconds into hours, minutes and seconds and joins them with colons, each
 * padded to at least two digits.
 */
using System;
using UnityEngine;

public static class IntExtensions {
    public static String ToTimeLeft(this int secondsLeft) {
        // Example: 3725 gives 1 hour with 125 left, then 2 minutes and 5 seconds, so "01:02:05".
        int hours = secondsLeft / 3600;
        secondsLeft = secondsLeft-hours*3600;
        int minutes = secondsLeft / 60;
        secondsLeft = secondsLeft-minutes*60;
        return hours.TwoDigit() + ":" + minutes.TwoDigit() + ":" + secondsLeft.TwoDigit();
    }

    public static String TwoDigit(this int i) {
        if (i <= 9) {
            return "0" + i;
        } else {
            return "" + i;
        }
    }

}
