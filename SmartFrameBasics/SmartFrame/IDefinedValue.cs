/*
 * These types wrap a value together with a flag that says whether it is set. DefinedValueRO stores
 * both, and DefinedValue adds Set and Reset. The proxy variants forward every read and write to
 * delegates, often closures over another instance, so they follow its later changes. Converting
 * implicitly to the raw value throws when nothing is defined.
 */
using System;

namespace SmartFrame {
  public abstract class IDefinedValue<TValue>
    where TValue: IConvertible
  {

    public abstract TValue Value { get; }
    public abstract bool IsDefined { get; }

    /// <summary>
    /// Throws InvalidOperationException when the flag is false; a null wrapper fails with
    /// NullReferenceException.
    /// </summary>
    public static implicit operator TValue(IDefinedValue<TValue> defValue) {
      if(!defValue.IsDefined) {
        throw new InvalidOperationException("Value is not defined.");
      }

      return defValue.Value;
    }
  }

  [System.Diagnostics.DebuggerDisplay("{Value} - {IsDefined}")]
  public class DefinedValueRO<TValue>:
    IDefinedValue<TValue>
    where TValue: IConvertible
  {
    protected TValue value;
    protected bool   isDefined;

    /// <summary>
    /// Each access makes a new instance that holds default(TValue) and a false flag.
    /// </summary>
    public static DefinedValueRO<TValue> notDefined {
      get { return new DefinedValueRO<TValue>(default(TValue), false); }
    }
    public DefinedValueRO(TValue v, bool isDef = true) {
      this.value = v;
      this.isDefined = isDef;
    }

    public override TValue Value {
      get { return value; }
    }
    public override bool IsDefined {
      get { return isDefined; }
    }

    /// <summary>
    /// A null nullable gives the default value with IsDefined false; for example,
    /// Create&lt;int&gt;(null) gives Value 0 and IsDefined false.
    /// </summary>
    public static DefinedValueRO<TSource> Create<TSource>(Nullable<TSource> source) where TSource: struct, IConvertible { 
      return new DefinedValueRO<TSource>(source.HasValue ? source.Value : default(TSource), source.HasValue);
    }
  }

  public class DefinedValue<TValue>:
    DefinedValueRO<TValue>,
    ISetValue<TValue>
    where TValue: IConvertible
  {
    public DefinedValue(TValue v, bool isDef = true) : base(v,isDef) {}

    public void Set(TValue newValue) {
      value = newValue;
      isDefined = true;
    }
    /// <summary>
    /// Only the flag is cleared; Value still returns the last stored value.
    /// </summary>
    public void Reset() {
      isDefined = false;
    }
    public static new DefinedValue<TSource> Create<TSource>(Nullable<TSource> source) where TSource: struct, IConvertible { 
      return new DefinedValue<TSource>(source.HasValue ? source.Value : default(TSource), source.HasValue);
    }
  }

  [System.Diagnostics.DebuggerDisplay("=> {Value} - {IsDefined}")]
  public class DefinedValueROProxy<TValue>:
    IDefinedValue<TValue>
    where TValue: IConvertible
  {
    protected Func<TValue> getValue;
    protected Func<bool>   getIsDefined;

    public DefinedValueROProxy(Func<TValue> gV, Func<bool> gD) {
      this.getValue    = gV;
      this.getIsDefined   = gD;
    }

    public override TValue Value {
      // With null delegates, Value gives the default and IsDefined gives false.
      get { return getValue == null ? default(TValue) : getValue(); }
    }
    public override bool IsDefined {
      get { return getIsDefined == null ? false : getIsDefined(); }
    }
    /// <summary>
    /// Copies the delegates, so both proxies read the same source.
    /// </summary>
    public static DefinedValueROProxy<TValue> Create(DefinedValueROProxy<TValue> other) {
      return new DefinedValueROProxy<TValue>(other.getValue, other.getIsDefined);
    }
    /// <summary>
    /// Captures other in closures, so the proxy follows later changes to it instead of copying its
    /// current state.
    /// </summary>
    public static DefinedValueROProxy<TValue> Create(DefinedValueRO<TValue> other) {
      return new DefinedValueROProxy<TValue>(
        () => other.Value,
        () => other.IsDefined
      );
    }
  }

  public class DefinedValueProxy<TValue>:
    DefinedValueROProxy<TValue>,
    ISetValue<TValue>
    where TValue: IConvertible
  {
    private Action<TValue> setValue;
    private Action         resetValue;

    public DefinedValueProxy(Func<TValue> gV, Func<bool> gD, Action<TValue> sV, Action rV) : base(gV,gD) {
      this.setValue   = sV;
      this.resetValue = rV;
    }
    /// <summary>
    /// With no setter delegate, Set falls back to Reset.
    /// </summary>
    public void Set(TValue value) {
      if(setValue != null) setValue(value);
      else Reset();
    }
    public void Reset() {
      if(resetValue != null) resetValue();
    }
    public static DefinedValueProxy<TValue> Create(DefinedValueProxy<TValue> other) {
      return new DefinedValueProxy<TValue>(other.getValue, other.getIsDefined, other.setValue, other.resetValue);
    }
    public static DefinedValueProxy<TValue> Create(DefinedValue<TValue> other) {
      return new DefinedValueProxy<TValue>(
        () => other.Value,
        () => other.IsDefined,
        (x) => other.Set(x),
        ()  => other.Reset()
      );
    }
  }
}
