/*
 * Event data carrying a message and an integer duration.
 */
using System;

namespace Reliance.NET.UI;

public class TickerEventArgs : EventArgs
{
    public string Message { get; set; }
    public int Duration { get; set; }
}
