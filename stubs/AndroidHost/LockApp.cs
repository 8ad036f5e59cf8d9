// Stand-in for the separate Lock app (package com.cyvimex.locker) that a display's user installs
// from the store: only its side of the display's lock job. Launched with the action
// com.cyvimex.locker.force it switches the display's lock: it reads LockTheDisplay from the
// display's settings provider (content://com.cyvimex.display.settings), writes the other value
// back, and returns to the display, which reads the value as it resumes. Its own screen and any
// PIN of its own are not here.
using System;
using Android.Content;
using Android.OS;

namespace AndroidHost
{
    static class LockApp
    {
        public const string Package = "com.cyvimex.locker";
        const string Setting = "LockTheDisplay";

        /// <summary>The app's activity comes over the display's (which pauses and stops), does its work and hands back.</summary>
        public static void Start(Intent intent, Android.App.Activity display)
        {
            Looper.MainLooper.Post(() =>
            {
                Console.WriteLine($"host: Lock app started ({intent.Action}): MainActivity.OnPause, OnStop");
                display.PerformPause();
                display.PerformStop();
                if (intent.Action == Package + ".force")
                {
                    var settings = Android.Net.Uri.Parse("content://com.cyvimex.display.settings");
                    var resolver = Android.App.Application.Context.ContentResolver;
                    var cursor = resolver.Query(settings, null, Setting, null, null);
                    cursor.MoveToNext();
                    var locked = bool.Parse(cursor.GetString(cursor.GetColumnIndex("value")));
                    var values = new ContentValues();
                    values.Put(Setting, !locked);
                    resolver.Update(settings, values, Setting, null);
                    Console.WriteLine($"host: Lock app: {Setting} {!locked}");
                }
                Console.WriteLine("host: Lock app returns to the display: MainActivity.OnRestart, OnStart, OnResume");
                display.PerformRestart();
                display.PerformResume();
            });
        }
    }
}
