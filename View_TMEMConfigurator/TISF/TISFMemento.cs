/*
 * Pairs a TISFSettings state with an optional extra object, which is run through
 * SerialisationUtil.CreateDeepCopy when a memento is built from another memento or from settings
 * plus content. On Dispose the extra object is disposed if it is IDisposable, and then the base
 * memento is disposed.
 */
using System;
using System.Xml.Serialization;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    public class TISFMemento : Memento<TISFSettings>
    {
        public Object AdditionalContent { get; set; }
        /// <summary>
        /// A null memento passes a null state to the base constructor and leaves AdditionalContent
        /// unset.
        /// </summary>
        public TISFMemento(TISFMemento memento) : this(memento?.State)
        {
            if (memento != null)
                AdditionalContent = SerialisationUtil.CreateDeepCopy(memento.AdditionalContent); 
        }
        public TISFMemento(TISFSettings state) : base(state) { }
        public TISFMemento(TISFSettings state, Object additionalContent) : this(state)
        {
            AdditionalContent = SerialisationUtil.CreateDeepCopy(additionalContent); 
        }
        public override void Dispose()
        {
            // A non-disposable AdditionalContent is left in place.
            if ((AdditionalContent != null) && (AdditionalContent is IDisposable))
            {
                (AdditionalContent as IDisposable).Dispose();
                AdditionalContent = null;
            }
            base.Dispose();
        }
    }

}
