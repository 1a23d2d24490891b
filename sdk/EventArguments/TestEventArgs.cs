/*
 * Carry one tester message, abort or error text, or one measurement, to the device's event
 * handlers.
 */
using System;
using EvsaRio.SDK.Data;

namespace EvsaRio.SDK.EventArguments
{
    public class TestMessageEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class TestMeasurementEventArgs : EventArgs
    {
        public Measurement Measurement { get; set; }
    }
}
