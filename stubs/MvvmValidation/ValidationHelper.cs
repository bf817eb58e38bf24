// Stand-in for MvvmValidation (ValidationHelper): keeps the rules a view model adds in ConfigureValidation and runs them.
// A rule's target is named by the last member of its expression (() => Address.AddressLine1 is "AddressLine1").
// Rules run in the order they were added; once a rule fails for a target, the later rules for that target are skipped,
// so each target has at most one error (the first failing one). AddRequiredRule fails only on null or an empty string.
// Rule delegates that throw let the exception through to the caller.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace MvvmValidation
{
    public class ValidationHelper
    {
        private readonly object _sync = new object();
        private readonly List<Rule> _rules = new List<Rule>();

        /// <summary>
        /// Nothing in the project suspends validation, so this stays false.
        /// </summary>
        public bool IsValidationSuspended => false;

        public void AddRule(Expression<Func<object>> target, Func<RuleResult> validateDelegate)
        {
            if (validateDelegate == null)
            {
                throw new ArgumentNullException(nameof(validateDelegate));
            }

            var rule = new Rule(TargetName(target), validateDelegate);
            lock (_sync)
            {
                _rules.Add(rule);
            }
        }

        public void AddRequiredRule(Expression<Func<object>> target, string errorMessage)
        {
            var name = TargetName(target);
            var getValue = target.Compile();

            var rule = new Rule(name, () =>
            {
                var value = getValue();
                return RuleResult.Assert(value != null && !(value is string text && text.Length == 0), errorMessage);
            });
            lock (_sync)
            {
                _rules.Add(rule);
            }
        }

        public ValidationResult ValidateAll()
        {
            return Run(null);
        }

        public ValidationResult Validate(Expression<Func<object>> target)
        {
            return Run(TargetName(target));
        }

        /// <summary>
        /// Runs the rules of one target; a string is the target's name.
        /// </summary>
        public ValidationResult Validate(object target)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            return Run(target as string ?? target.ToString());
        }

        /// <summary>
        /// Only builds and returns the result. Unlike MvvmValidation, this stub keeps no last
        /// result for GetResult and raises no ResultChanged event.
        /// </summary>
        private ValidationResult Run(string targetName)
        {
            List<Rule> rules;
            lock (_sync)
            {
                rules = new List<Rule>(_rules);
            }

            var errors = new List<ValidationError>();
            var failedTargets = new HashSet<string>();
            foreach (var rule in rules)
            {
                if (targetName != null && rule.Target != targetName)
                {
                    continue;
                }

                if (failedTargets.Contains(rule.Target))
                {
                    continue;
                }

                var result = rule.Validate() ?? RuleResult.Valid();
                if (!result.IsValid)
                {
                    failedTargets.Add(rule.Target);
                    errors.Add(new ValidationError(rule.Target, result.Error));
                }
            }

            return new ValidationResult(new ValidationErrorCollection(errors));
        }

        private static string TargetName(Expression<Func<object>> target)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            var body = target.Body;
            if (body is UnaryExpression unary
                && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
            {
                body = unary.Operand;
            }

            if (body is MemberExpression member)
            {
                return member.Member.Name;
            }

            throw new ArgumentException("A validation target must be a property or field, e.g. () => Name.", nameof(target));
        }

        private sealed class Rule
        {
            public Rule(string target, Func<RuleResult> validate)
            {
                Target = target;
                Validate = validate;
            }

            public string Target { get; }

            public Func<RuleResult> Validate { get; }
        }
    }
}
