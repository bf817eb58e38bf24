// Stand-in for MvvmCross (MvvmCross.Binding.BindingContext): one fluent binding: For (target property or custom
// binding name; omitted = the view type's default from IMvxBindingNameLookup), To (source path), WithConversion, Mode.
// As in MvvmCross, a binding that cannot be made (null target, no default name, no such property) is traced and skipped.
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using MvvmCross.Binding.Bindings;
using MvvmCross.Converters;

namespace MvvmCross.Binding.BindingContext
{
    /// <summary>
    /// WithConversion here takes only a converter instance, and PathOf throws on a path with an
    /// indexer. MvvmCross also accepts a converter name and indexed paths such as x =&gt;
    /// x.Items[0].
    /// </summary>
    internal interface IMvxFluentBindingApplicable
    {
        void Apply(IMvxBindingContext context);
    }

    public class MvxFluentBindingDescription<TTarget, TSource> : IMvxFluentBindingApplicable
        where TTarget : class
    {
        private readonly TTarget _target;
        private readonly MvxBindingDescription _description = new MvxBindingDescription();

        public MvxFluentBindingDescription(TTarget target)
        {
            _target = target;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(string targetPropertyName)
        {
            _description.TargetName = targetPropertyName;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetPropertyPath)
            => For(PathOf(targetPropertyPath.Body));

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourcePropertyPath)
        {
            _description.SourcePath = PathOf(sourcePropertyPath.Body);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(IMvxValueConverter converter, object converterParameter = null)
        {
            _description.Converter = converter;
            _description.ConverterParameter = converterParameter;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> Mode(MvxBindingMode mode)
        {
            _description.Mode = mode;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> OneWay() => Mode(MvxBindingMode.OneWay);

        public MvxFluentBindingDescription<TTarget, TSource> TwoWay() => Mode(MvxBindingMode.TwoWay);

        void IMvxFluentBindingApplicable.Apply(IMvxBindingContext context)
        {
            if (_target == null)
            {
                Trace.WriteLine($"Binding to '{_description.SourcePath}' has a null target; ignored");
                return;
            }
            _description.TargetName ??= DefaultTargetName(_target.GetType());
            if (_description.TargetName == null)
            {
                Trace.WriteLine($"No default binding property for {_target.GetType().FullName}; binding to '{_description.SourcePath}' ignored");
                return;
            }
            context.RegisterBinding(_target, new MvxFullBinding(_target, _description));
        }

        private static string DefaultTargetName(Type targetType)
        {
            return Mvx.IoCProvider != null && Mvx.IoCProvider.TryResolve(out IMvxBindingNameLookup lookup)
                ? lookup.DefaultFor(targetType)
                : null;
        }

        // "A.B.C" from x => x.A.B.C (a boxing conversion around it is ignored); "" from x => x.
        private static string PathOf(Expression body)
        {
            if (body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert)
            {
                body = unary.Operand;
            }
            var path = string.Empty;
            while (body is MemberExpression member)
            {
                path = path.Length == 0 ? member.Member.Name : member.Member.Name + "." + path;
                body = member.Expression;
            }
            if (!(body is ParameterExpression))
            {
                throw new ArgumentException("Expected a property path like x => x.A.B");
            }
            return path;
        }
    }
}
