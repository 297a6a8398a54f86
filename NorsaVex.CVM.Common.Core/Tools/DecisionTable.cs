#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NorsaVex.CVM.Common.Core.Log;
using log4net;

#endregion

namespace NorsaVex.CVM.Common.Core.Tools
{
    /// <summary>
    ///     Decision table can store one-dimensional two-valued decision making tables with inreratively added rules.
    ///     It can execute whole decision table on given set of conditions being checked and return executed action's names.
    /// </summary>
    public class DecisionTable
    {
        #region "Private properties"

        private readonly List<Condition> conditions = new List<Condition>();
        private readonly List<Rule> rules = new List<Rule>();
        /// <summary>
        /// A limit of 31 conditions uses 62 bits of the 64-bit outcome set. Each condition needs
        /// two bits, so the shift never reaches the sign bit.
        /// </summary>
        private const int SCOPELIMIT = 31;
        private int conditionInstancesCounter;
        private int outcomesCounter;
        private ILog log;

        #endregion

        #region "Constructors"

        public DecisionTable()
        {
            log = LogManager.GetLogger(GetType());
        }

        #endregion

        #region "Published methods"

        /// <summary>
        ///     Adds new binary condition - returns ICondition with its outcomes
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public ICondition NewCondition(Func<bool> predicate)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("NewCondition"))
            {
                if (predicate == null)
                {
                    var msg = $"Predicate argument is null.";
                    log.Fatal(msg);
                    throw new ArgumentNullException(msg);
                }
                CheckLimit();
                // Each condition takes two consecutive bits, true first and false second, so the
                // first condition gets 1 and 2 and the second gets 4 and 8. CheckLimit runs first
                // so a rejected call leaves the counter unchanged.
                var condition = new Condition(predicate, 1L << outcomesCounter++, 1L << outcomesCounter++);
                conditions.Add(condition);

                // The regex trims a compiler-generated lambda name such as "<Method>b__0" down to
                // "Method" for the log. A named method is logged unchanged.
                log.DebugFormat("Added new condition: '{0}'", Regex.Replace(predicate.Method.Name, @"<(?<name>[\w\d]+)>.*", "${name}"));
                return condition;
            }
        }

        /// <summary>
        ///     Adds new rule - any of outcomes that on level are less then 31, so that it can be treated in a int bitmap.
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="action"></param>
        /// <param name="outcomes"></param>
        public void AddRule(string actionName, Action action, params long[] outcomes)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("AddRule"))
            {
                rules.Add(new Rule(actionName, action, outcomes));

                log.DebugFormat("Added rule: {0}", actionName);
            }
        }

        /// <summary>
        ///     Adds exclusive rule. If more then one exclusive rule would be executed it will be executed only first of them.
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="action"></param>
        /// <param name="isExclusive"></param>
        /// <param name="outcomes"></param>
        public void AddRule(string actionName, Action action, bool isExclusive, params long[] outcomes)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("AddRule (Excl.)"))
            {
                rules.Add(new Rule(actionName, action, isExclusive, outcomes));

                log.DebugFormat(isExclusive ? "Added 'exclusive' rule: {0}" : "Added rule: {0}", actionName);
            }
        }

        /// <summary>
        ///     Executres DecisionTable - returns IEnumerable<string> of executed rule names
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> Execute()
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("Execute"))
            {
                // Collect all outcomes to 64 bit integer
                var setOfAutcomes = 0L;
                // Every predicate is evaluated on each call, in the order the conditions were
                // added. Exactly one of each condition's two bits ends up set.
                conditions.ForEach(c => { setOfAutcomes |= c.Execute(); });

                // Execute rules excepting "exclusive" ones
                var all = rules.Where(rule => !rule.ExclusiveMarker).ToList();
                // A rule fires when each listed outcome bit is present in the set. A rule with an
                // empty outcome list therefore always fires.
                var executed = all.Select(rule => rule.Execute(setOfAutcomes)).Where(actName => actName != null).ToList();

                // After all other rules are executed if none of them was executed - exclusive rules are evaluated
                var exclusive = rules.Except(all).ToList();
                // An exclusive rule runs only when no ordinary rule fired. Only the first
                // exclusive rule whose outcomes are met is run, even if several are.
                if (executed.Count == 0 && exclusive.Any()) executed.AddRange(exclusive.Select(rule => rule.Execute(setOfAutcomes)).Where(actName => actName != null).Take(1));

                log.DebugFormat("Executed");
                return executed;
            }
        }

        #endregion

        #region "Private methods"

        //Checks if condition factory has exceeded assured scope
        private void CheckLimit()
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("CheckLimit"))
            {
                conditionInstancesCounter ++;
                // The counter is checked after it is incremented, so the 32nd call throws. A throw
                // leaves the counter past the limit, so every later call also throws.
                if (conditionInstancesCounter > SCOPELIMIT)
                {
                    var msg = $"Exceeded scope limit: '{SCOPELIMIT}'";
                    log.Fatal(msg);
                    throw new ArgumentOutOfRangeException(msg);
                }
            }
        }

        #endregion

        #region Nested type: Rule

        private class Rule
        {
            internal readonly bool ExclusiveMarker;

            public Rule(string actionName, Action action, long[] subSetOfOutcomes)
            {
                SubSetOfOutcomes = subSetOfOutcomes;
                Action = new KeyValuePair<Action, string>(action, actionName);
            }

            // indicates if the rule is exclusive, and will be executed only if there is no other rule executed on given set of outcomes
            public Rule(string actionName, Action action, bool isExclusive, long[] subSetOfOutcomes) : this(actionName, action, subSetOfOutcomes)
            {
                ExclusiveMarker = isExclusive;
            }

            private long[] SubSetOfOutcomes { get; set; }
            private KeyValuePair<Action, string> Action { get; set; }

            public string Execute(long setOfOutcomes)
            {
                if (!AllConditionsMet(setOfOutcomes)) return null;
                Action.Key();
                return Action.Value;
            }

            private bool AllConditionsMet(long setOfOutcomes)
            {
                // Outcomes are ANDed across the list. Passing both the True and False bits of the
                // same condition can never match.
                return SubSetOfOutcomes.All(outcome => (setOfOutcomes & outcome) != 0);
            }
        }

        #endregion

        #region Nested type: Condition

        private class Condition : ICondition
        {
            public Condition(Func<bool> predicate, long t, long f)
            {
                True = t;
                False = f;
                Predicate = predicate;
            }

            public long True { get; private set; }
            public long False { get; private set; }
            private Func<bool> Predicate { get; set; }

            public long Execute()
            {
                // Returns exactly one of the two bits assigned to this condition.
                if (!Predicate()) return False;
                return True;
            }
        }

        #endregion

        #region Nested type: ICondition

        public interface ICondition
        {
            long True { get; }
            long False { get; }
        }

        #endregion
    }
}
