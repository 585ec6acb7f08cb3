/*
 * Shared enums and the output delegate. ValueStyle, ValueType and ValueConversion are the settings
 * SystemMonitor gives each SystemInfo to describe how a sampled counter is read, scaled and shown.
 */
using System;
using System.Management;
using System.ServiceProcess;
using System.Diagnostics;

namespace PerfStatus
{
    public enum OutputType : int
    {
        Console,
        Debug,
        Log
    };


    public delegate void OutputDelegate(string format, params object[] objs);


    public enum ValueStyle
    {
        Unknown,
        Unit,
        Percent,
        KB,
        MB,
        Unitps,
        KBps,
        MBps,
        DeltaCountps,
    }

    public enum ValueType
    {
        Absolute,
        Delta,
        PerSec,
    }

    public enum ValueConversion
    {
        None,
        Multiply,
        Divide,
    }
}
