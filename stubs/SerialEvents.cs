// Stands in for SerialPort.DataReceived under Mono, whose SerialPort declares the event but never
// raises it. On Mono, Watch reads the open port on a thread of its own and calls the handler when
// bytes wait, as .NET raises DataReceived on a thread of its own; elsewhere it does nothing.
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace Timing
{
    public static class SerialEvents
    {
        public static void Watch(SerialPort port, SerialDataReceivedEventHandler handler)
        {
            if (null == Type.GetType("Mono.Runtime"))
            {
                return;
            }
            Thread thread = new Thread(() =>
            {
                try
                {
                    while (port.IsOpen)
                    {
                        if (port.BytesToRead > 0)
                        {
                            handler(port, null);
                        }
                        else
                        {
                            Thread.Sleep(20);
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                    // closed while reading
                }
                catch (IOException)
                {
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
