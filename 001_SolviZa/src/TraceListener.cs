using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using InterMAPhics;

namespace SolviZa
{
    /**
    *
    * \ingroup CLI_Utilities
    */
    public class TraceEventArg
    {
        /// <summary>
        /// Only one of isString, isInt and isHandle is true at a time; each value setter sets its
        /// own flag and clears the other two.
        /// </summary>
        private String name;
        private Boolean isString;
        private String strVal;
        private Boolean isInt;
        private Int32 intVal;
        private Boolean isHandle;
        private UInt64 handleVal;

        /// <summary>
        /// A new argument starts with no value kind set, so all three Is* flags read false until a
        /// value setter runs.
        /// </summary>
        public TraceEventArg()
        {
            name = "";
            isString = false;
            strVal = "";
            isInt = false;
            intVal = 0;
            isHandle = false;
            handleVal = 0;
        }

        public String Name
        {
            set { name = value; }
            get { return name; }
        }

        public Boolean IsString
        {
            // Marshals the flag as a single byte for callers that cross the native boundary.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return isString; }
        }

        public String StringVal
        {
            set
            {
                // Setting a string value makes this argument a string; an int or handle stored
                // earlier stays in its field but no longer counts.
                strVal = value;
                isString = true;
                isInt = false;
                isHandle = false;
            }
            get { return strVal; }
        }

        public Boolean IsInt
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return isInt; }
        }

        public int IntVal
        {
            set
            {
                // Setting an int value makes this argument an int and clears the string and handle
                // flags.
                intVal = value;
                isInt = true;
                isString = false;
                isHandle = false;
            }
            get { return intVal; }
        }

        public Boolean IsHandle
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return isHandle; }
        }

        public UInt64 HandleVal
        {
            set
            {
                // Setting a handle value makes this argument a handle and clears the string and
                // int flags.
                handleVal = value;
                isHandle = true;
                isString = false;
                isInt = false;
            }
            get { return handleVal; }
        }

    }

    /** class SolviZa.EventInfo 
    * This class is used by the C++ generated C# bindings to pass
    * event data structures to the C# application.
    *
    * Properties:
    *  - Name: Gets the name of the event,
    *  - Duration: Gets the duration of the event.
    *  - Timestamp: Gets the starting timestamp for the event
    *  - Args: Gets the event parameters in an arraylist
      \ingroup CLI_Utilities
    */
    public class EventInfo
    {
        private String name;
        private UInt64 duration;
        private UInt64 timestamp;
        private List<TraceEventArg> args;

        /// <summary>
        /// Args is left null here, so a listener must check Args for null before it loops over it.
        /// </summary>
        public  EventInfo()
        {
            name = "";
            duration = 0;
            timestamp = 0;
        }

        public String Name
        {
            set { name = value; }
            get { return name; }
        }

        public UInt64 Duration
        {
            set { duration = value; }
            get { return duration; }
        }

        public UInt64 Timestamp
        {
            set { timestamp = value; }
            get { return timestamp; }
        }

        public List<TraceEventArg> Args
        {
            set { args = value; }
            get { return args; }
        }

    }

    /** class SolviZa.CounterInfo
    *
    * \ingroup CLI_Utilities
    */
    public class CounterInfo
    {
        private String name;
        private Int32 value;

        /// <summary>
        /// Name starts empty and Value starts at zero until the native side fills them in.
        /// </summary>
        public  CounterInfo()
        {
            name = "";
            value = 0;
        }


        public String Name
        {
            set { name = value; }
            get { return name; }
        }

        public Int32 Value
        {
            // The parameter shadows the field named value, so this. is required to assign the
            // field.
            set { this.value = value; }
            get { return value; }
        }
    }

    /** class SolviZa.TraceListener
    * This class creates an external interface to be used by the InterMAP Trace call
    * Instantiate this class in the C# code and assign it via the setListener method of the
    * Trace class.  Override the two callbacks: "onEvent" and "onCounter" in the C# class to receive run-time
    * tracing information.
    * e.g.
    *   TraceListener listener = new TraceListener();
    *   Trace.setListener(listener);
    * class MyListener : TraceListener
    * {
    *     public override void onEvent(EventInfo info)
    *     {
    *         String st = info.Name;
    *         st = String.Format(" Dur = {0}, ts={1}", info.Duration, info.Timestamp);
    *         Console.WriteLine(st);
    *         if (info.Args != null)
    *         {
    *             foreach (TraceEventArg p in info.Args)
    *             {
    *                 Console.WriteLine(" name = {0} {1}", p.Name, p.StringVal );
    *             }
    *         }
    *     }
    *
    *     public override void onCounter(CounterInfo info)
    *     {
    *     }
    * }
    *
    *
    *
    * \ingroup CLI_Utilities
    */
    public class TraceListener
    {
        public delegate void TraceEvent(EventInfo eve);
        public delegate void TraceCounter(CounterInfo counter);

        /// <summary>
        /// Native listener object that the engine calls back into; it is allocated in the
        /// constructor and is never freed in this class.
        /// </summary>
        unsafe internal InterMAPhics.TraceListener *adapter;

        public unsafe TraceListener()
        {
            // The delegates bind to the virtual methods, so overrides in a derived class receive
            // the callbacks.
            TraceEvent onEveCB = new TraceEvent(onEvent);
            TraceCounter onCounCB = new TraceCounter(onCounter);

            TraceEventAdapter* traceAdapter;
            // Allocates 40 bytes of raw native memory; the native constructor then runs in place
            // on that block.
            TraceEventAdapter* newlyAllocated = (TraceEventAdapter*)Interop.new_(40);
            bool constructed = false;
            try
            {
                // A failed allocation leaves the adapter null instead of constructing into a null
                // block.
                traceAdapter = newlyAllocated == null ? null : Interop.TraceEventAdapter_TraceEventAdapter(newlyAllocated, onEveCB, onCounCB);
                constructed = true;
            }
            finally
            {
                // Frees the raw block only if the native constructor threw, so a built adapter is
                // never released here.
                if (!constructed) Interop.delete(newlyAllocated, 40);
            }
            adapter = (InterMAPhics.TraceListener*)traceAdapter;

            // Keeps this instance reachable until construction has finished.
            GC.KeepAlive(this);
        }

        public virtual void onEvent(EventInfo info)
        {
        }

        public virtual void onCounter(CounterInfo info)
        {
        }
    }

    //! Class to emit trace events
    //! This class is used to manage the trace information that is used
    //! to analyze performance of the C++ core code.
    /**
    * \ingroup CLI_Utilities
    * 
    */

    public class Trace : BaseObject
    {
        /// <summary>
        /// A static reference keeps the listener, and so its delegates, reachable while the native
        /// side may still call them.
        /// </summary>
        static private TraceListener listener = null;

        public static unsafe void registerThread(String threadName)
        {
            // The ANSI copy of the name is allocated with StringToHGlobalAnsi and never freed
            // here.
            Interop.TraceSetThreadName((sbyte*)Marshal.StringToHGlobalAnsi(threadName));
        }


        public static unsafe void setListener(TraceListener listener)
        {
            // Store the listener before registering it so that callbacks can only arrive for a
            // referenced object; a null listener throws on listener.adapter after the field is
            // already set.
            Trace.listener = listener;

            Interop.TraceSetListener(listener.adapter);
        }

        public static TraceListener getListener()
        {
            return listener;
        }

        public static unsafe void setPath(String path)
        {
            // The ANSI buffer for the path is not freed here.
            Interop.TraceSetPath((sbyte*)Marshal.StringToHGlobalAnsi(path));
        }

        public static unsafe void setTitle(String title)
        {
            // The ANSI buffer for the title is not freed here.
            Interop.TraceSetTitle((sbyte*)Marshal.StringToHGlobalAnsi(title));
        }

        public static void start()
        {
           Interop.TraceStart();
        }

        public static void stop()
        {
            Interop.TraceStop();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static Boolean active()
        {
            return Interop.TraceActive();
        }

        public static void enableOptions(InterMAPhics.TraceOptionFlags options)
        {
            Interop.TraceEnableOptions(options);
        }

        public static void disableOptions(InterMAPhics.TraceOptionFlags options)
        {
            Interop.TraceDisableOptions(options);
        }

        public static InterMAPhics.TraceOptionFlags enabledOptions()
        {
            return Interop.TraceEnabledOptions();
        }
    }


}
