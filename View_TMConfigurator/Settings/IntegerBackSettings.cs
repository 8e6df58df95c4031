using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SmartFrame.App.Settings;

namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    public class IntegerBackSettings : BaseSettingsSerializable
    {
        /// <summary>
        /// already converted back data
        /// </summary>
        protected Dictionary<int, int> BackValueList
        {
            get { return this.GetValue(() => new Dictionary<int, int>()); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public IntegerBackSettings() { }


        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">streamingcontext</param>
        public IntegerBackSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Serialization method
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">streamingcontext</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }


        /// <summary>
        /// Write back a value in the dictionary of converted integer values
        /// </summary>
        /// <param name="parNr"></param>
        /// <param name="returnValue"></param>
        public virtual void SetBackValue(int parNr, int returnValue)
        {
            this.BackValueList[parNr] = returnValue;
        }

        /// <summary>
        /// Return a back conversion value from the dictionary
        /// </summary>
        /// <param name="parNr"></param>
        /// <returns></returns>
        public virtual int GetBackValue(int parNr)
        {
            if (!this.BackValueList.ContainsKey(parNr))
            {
                // Reading a missing key stores 0 for it, so a read adds an entry to the saved
                // data.
                this.BackValueList.Add(parNr, 0);
            }
            return this.BackValueList[parNr];
        }

        /// <summary>
        /// Store a float value as unsigned 16bit integer with a scaling factor from float to fixpoint: int(floaValue / scale)
        /// </summary>
        /// <param name="value">float value to store as int</param>
        /// <param name="scaling">scale or resolution/inverted scale that preserves accuracy</param>
        /// <param name="parNr"> access id: index for store</param>
        protected void SaveFloatAsInt(float value, float scaling, int parNr)
        {
            // Rounds half to even; for example 2.5 / 1.0 gives 2, and 0.25 / 0.1 gives 2 or 3
            // depending on float precision. A quotient beyond the int range throws
            // OverflowException.
            this.SetBackValue(parNr, (Convert.ToInt32(Math.Round((double)(value / scaling)))));
        }

        /// <summary>
        /// restore float value from unsigned 16 bit integer by multiplying the value with the scale: float(int * scale)
        /// </summary>
        /// <param name="parNr">access id: index for read</param>
        /// <param name="scaling">scale or resolution/inverted scale that preserves accuracy</param>
        protected float GetFloatFromInt(int parNr, float scaling)
        {
            // Gives only an approximation of the saved value, with a step of one scaling unit; a
            // parameter never saved gives 0.
            return this.GetBackValue(parNr) * scaling;
        }
    }
}
