// Stand-in for MvvmCross (MvvmCross.Binding.Bindings): one live binding between a source path on the data context and
// a target binding (from IMvxTargetBindingFactory in IoC, else a plain registry; none found = an inert binding,
// traced, as MvvmCross only warns). Source side: every object on the
// path (properties and indexers, see MvxSourcePath) that implements INotifyPropertyChanged is watched (weakly); a
// change re-reads the path and, through the converter, sets the target. A path that can't be read to its end (an
// object on it is null, an indexer has no such key) sets the target's default (null for a reference type), as
// MvvmCross's fallback does. Nothing is set while the data context is null, or when the converter returns
// UnsetValue/DoNothing. TwoWay/OneWayToSource: the target's ValueChanged is converted back and
// written to the source property. OneTime sets the target once per data context. Updates run inline on the calling
// thread; as in MvvmCross, an exception while updating is traced, not thrown.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Binding.Extensions;
using MvvmCross.Converters;
using MvvmCross.WeakSubscription;

namespace MvvmCross.Binding.Bindings
{
    public class MvxFullBinding : MvxBinding, IMvxUpdateableBinding
    {
        private readonly MvxBindingDescription _description;
        private readonly MvxSourcePath _path;
        private readonly IMvxTargetBinding _targetBinding;
        private readonly MvxBindingMode _mode;
        private readonly List<(object Source, string Property, IDisposable Subscription)> _watched =
            new List<(object, string, IDisposable)>();
        private object _dataContext;
        private bool _updatingTarget;
        private bool _updatingSource;

        public MvxFullBinding(object target, MvxBindingDescription description)
        {
            _description = description;
            _path = new MvxSourcePath(description.SourcePath);
            if (!Factory.TryCreateBinding(target, description.TargetName, out _targetBinding))
            {
                Trace.WriteLine($"MvxFullBinding: no target binding '{description.TargetName}' on {target?.GetType().FullName}; binding ignored");
                return;
            }
            _mode = description.Mode != MvxBindingMode.Default ? description.Mode
                : _targetBinding.DefaultMode != MvxBindingMode.Default ? _targetBinding.DefaultMode
                : MvxBindingMode.OneWay;
            if (_mode == MvxBindingMode.TwoWay || _mode == MvxBindingMode.OneWayToSource)
            {
                _targetBinding.SubscribeToEvents();
                _targetBinding.ValueChanged += OnTargetValueChanged;
            }
        }

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                if (_targetBinding == null)
                {
                    return;
                }
                WatchSource();
                if (_mode != MvxBindingMode.OneWayToSource)
                {
                    UpdateTargetFromSource();
                }
            }
        }

        private static IMvxTargetBindingFactory Factory
            => Mvx.IoCProvider != null && Mvx.IoCProvider.TryResolve(out IMvxTargetBindingFactory factory)
                ? factory
                : new MvxTargetBindingFactoryRegistry();

        // The watched list is locked: view models raise changes from thread-pool threads, two at a time.
        private void WatchSource()
        {
            lock (_watched)
            {
                Unwatch();
                if (_mode != MvxBindingMode.OneWay && _mode != MvxBindingMode.TwoWay)
                {
                    return;
                }
                var current = _dataContext;
                foreach (var step in _path.Steps)
                {
                    if (current == null)
                    {
                        return;
                    }
                    if (current is INotifyPropertyChanged notifying)
                    {
                        _watched.Add((current, step.ChangeName, notifying.WeakSubscribe(OnSourcePropertyChanged)));
                    }
                    try
                    {
                        step.TryRead(current, out current);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"MvxFullBinding: reading '{_description.SourcePath}' failed: {ex}");
                        return;
                    }
                }
            }
        }

        private void Unwatch()
        {
            lock (_watched)
            {
                foreach (var watched in _watched)
                {
                    watched.Subscription.Dispose();
                }
                _watched.Clear();
            }
        }

        private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            (object Source, string Property, IDisposable Subscription)[] watchedNow;
            lock (_watched)
            {
                watchedNow = _watched.ToArray();
            }
            foreach (var watched in watchedNow)
            {
                if (ReferenceEquals(watched.Source, sender)
                    && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == watched.Property))
                {
                    WatchSource();
                    if (!_updatingSource)
                    {
                        UpdateTargetFromSource();
                    }
                    return;
                }
            }
        }

        private void UpdateTargetFromSource()
        {
            if (_dataContext == null)
            {
                return;
            }
            try
            {
                if (!_path.TryRead(_dataContext, out var value))
                {
                    _updatingTarget = true;
                    _targetBinding.SetValue(_targetBinding.TargetType.MakeSafeValue(null));
                    return;
                }
                if (_description.Converter != null)
                {
                    value = _description.Converter.Convert(value, _targetBinding.TargetType,
                        _description.ConverterParameter, CultureInfo.CurrentUICulture);
                }
                if (value == MvxBindingConstant.UnsetValue || value == MvxBindingConstant.DoNothing)
                {
                    return;
                }
                _updatingTarget = true;
                _targetBinding.SetValue(value);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MvxFullBinding: updating '{_description.TargetName}' from '{_description.SourcePath}' failed: {ex}");
            }
            finally
            {
                _updatingTarget = false;
            }
        }

        private void OnTargetValueChanged(object sender, MvxTargetChangedEventArgs e)
        {
            if (_updatingTarget || _dataContext == null || _path.IsEmpty)
            {
                return;
            }
            var owner = _dataContext;
            var last = _path.Steps[_path.Steps.Count - 1];
            foreach (var step in _path.Steps)
            {
                if (step != last && !step.TryRead(owner, out owner))
                {
                    return;
                }
            }
            try
            {
                var value = e.Value;
                if (_description.Converter != null)
                {
                    value = _description.Converter.ConvertBack(value, last.TypeOn(owner),
                        _description.ConverterParameter, CultureInfo.CurrentUICulture);
                }
                if (value == MvxBindingConstant.UnsetValue || value == MvxBindingConstant.DoNothing)
                {
                    return;
                }
                _updatingSource = true;
                last.TryWrite(owner, value);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MvxFullBinding: updating '{_description.SourcePath}' from '{_description.TargetName}' failed: {ex}");
            }
            finally
            {
                _updatingSource = false;
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                Unwatch();
                if (_targetBinding != null)
                {
                    _targetBinding.ValueChanged -= OnTargetValueChanged;
                    _targetBinding.Dispose();
                }
            }
            base.Dispose(isDisposing);
        }
    }
}
