/*
 * Stores six timing values as ints, each in a private field behind a property whose setter
 * compares before writing. The class is serializable and derives from INotifyPropertyChangedImpl,
 * so an instance can be saved and bound to an editor, where the Browsable flags decide which
 * properties are listed.
 */
using System;
using System.ComponentModel;

namespace SmartFrame.Basic.Protocol.DoCAN
{
    /// <summary>
    /// Diagnostic transport timing values, each starting at 1000 and raising a change notification
    /// only when the value differs.
    /// </summary>
    [Serializable]
    public class DoCANTimingParameter : INotifyPropertyChangedImpl
    {

        /// <summary>
        /// Each field below copies this value when an instance is created, so a new instance starts
        /// with every timing equal.
        /// </summary>
        public static readonly int Default_Timing = 1000;
        int n_As = Default_Timing;
        int n_Ar = Default_Timing;
        int n_Bs = Default_Timing;
        int n_Br = Default_Timing;
        int n_Cs = Default_Timing;
        int n_Cr = Default_Timing;

        [Browsable(true)]
        public int N_As
        {
            get { return n_As; }
            set
            {
                // Assigning the current value again is ignored, so repeated writes from a bound
                // editor raise no event.
                if (n_As != value)
                {
                    n_As = value;
                    // The string must match the property name, because listeners use it to tell
                    // which value changed; renaming the property means editing this literal too.
                    NotifyPropertyChanged("N_As");
                }
            }
        }
        [Browsable(true)]
        public int N_Ar
        {
            get { return n_Ar; }
            set
            {
                if (n_Ar != value)
                {
                    n_Ar = value;
                    NotifyPropertyChanged("N_Ar");
                }
            }
        }
        [Browsable(true)]
        public int N_Bs
        {
            get { return n_Bs; }
            set
            {
                if (n_Bs != value)
                {
                    n_Bs = value;
                    NotifyPropertyChanged("N_Bs");
                }
            }
        }
        /// <summary>
        /// Hidden from property grids, unlike the sender and receiver timings shown.
        /// </summary>
        [Browsable(false)]
        public int N_Br
        {
            get { return n_Br; }
            set
            {
                if (n_Br != value)
                {
                    n_Br = value;
                    NotifyPropertyChanged("N_Br");
                }
            }
        }
        /// <summary>
        /// Hidden from property grids as well; still serialised and notified like the others.
        /// </summary>
        [Browsable(false)]
        public int N_Cs
        {
            get { return n_Cs; }
            set
            {
                if (n_Cs != value)
                {
                    n_Cs = value;
                    NotifyPropertyChanged("N_Cs");
                }
            }
        }
        [Browsable(true)]
        public int N_Cr
        {
            get { return n_Cr; }
            set
            {
                // Like the other five setters, this one has no range check, so zero or negative
                // values are stored as given.
                if (n_Cr != value)
                {
                    n_Cr = value;
                    NotifyPropertyChanged("N_Cr");
                }
            }
        }
    }
}
