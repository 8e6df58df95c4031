/*
 * Evaluates feature sets of a device specification against a device mapping. AllFeaturesMatchProxy
 * walks a list of sets and asks an IFeatureSetCheck for each set's own result. It also follows
 * references to other sets, which getDependentFeartures resolves through the shared ID dictionary,
 * and evaluates them recursively. Results are folded with the operators and identity values from
 * CompareUtils, so an empty list yields the operator's identity value. CheckFeature checks a
 * single item and lets the caller choose the result when the item is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Basic.CANSpec
{
    public class NORVOLINFileDeviceFeatureCheck
    {

        /// <param name="feature"></param>
        /// <param name="valueToCheck"></param>
        /// <param name="neutralValue"></param>
        /// <returns></returns>
		public bool CheckFeature<TValue>(ICANSpecFeatureSetItem feature, IDefinedValue<TValue> valueToCheck, bool neutralValue)
            where TValue : IConvertible, IComparable
        {
            // A missing feature yields the caller's neutral value, so an absent item can be made
            // to pass or fail depending on how its result is combined afterwards.
            if (feature == null)
            {
                return neutralValue;
            }

            return feature.Matches(valueToCheck);
        }
    }

    public class NORVOLINFileFeatureSet : ICANSpecFeatureSet
    {
        /// <summary>
        /// Unique ID of featureset within NORVOLIN Spec,
        /// </summary>
        public short ID { get; set; }

        /// <summary>
        /// Operator to use for combining <see cref="Features" /> of this SO.
        /// </summary>
        public OperatorType Operator { get; set; }

        /// <summary>
        /// Features of this set by their key.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, ICANSpecFeatureSetItem> Features { get; set; } = new System.Collections.Generic.Dictionary<string, ICANSpecFeatureSetItem>();

        /// <summary>
        /// Check whether the <see cref="ICANSpecFeatureSet" /> matches the data given as argument.
        /// </summary>
        /// <param name="sensorMapping"></param>
        public bool CheckFeatures(ICANSpecSensorMapping sensorMapping)
        {
            return true;
        }
        
        
        /// <summary>
        /// Check whether the <see cref="ICANSpecFeatureSet" /> matches the data given as argument.
        /// </summary>
        /// <param name="tmibMapping"></param>
        public bool CheckFeatures(ICANSpecTMIBMapping tmibMapping)
        {
            return true;
        }


        /// <summary>
        /// Each set's checker result is combined with its referenced sets under that set's own
        /// operator, then folded into the running total under setOperator.
        /// </summary>
        public static bool AllFeaturesMatchProxy(IFeatureSetCheck Checker, ICANSpecBaseDeviceMapping deviceMapping, System.Collections.Generic.IEnumerable<ICANSpecFeatureSet> featureSets, OperatorType setOperator, System.Collections.Generic.Dictionary<short, ICANSpecFeatureSet> allFeatureSets)
        {
            bool currentResult = CompareUtils.GetIdentityValue(setOperator);

            // With no sets, the identity value of setOperator is returned unchanged.
            if (!featureSets.Any())
            {
                return currentResult;
            }

            bool totalResult = currentResult;
            Func<bool, bool, bool> operation = CompareUtils.GetBoolOperation(setOperator);
            foreach (ICANSpecFeatureSet featureSet in featureSets)
            {
                Func<bool, bool, bool> innerOperation = CompareUtils.GetBoolOperation(featureSet.Operator);
                bool result = CompareUtils.GetIdentityValue(featureSet.Operator);

                bool checkResult = Checker.CheckFeatures(featureSet, deviceMapping);

                IEnumerable<ICANSpecFeatureSet> featuresReferenced = getDependentFeartures(featureSet, allFeatureSets);
                if (featuresReferenced.Any())
                {
                    // Referenced sets are evaluated as one group with this set's operator, then
                    // joined to this set's own check result by that same operator.
                    result = AllFeaturesMatchProxy(Checker, deviceMapping, featuresReferenced, featureSet.Operator, allFeatureSets);
                    result = innerOperation(checkResult, result);
                }
                else
                {
                    // Without references, the set's result is its checker result alone.
                    result = checkResult;
                }

                totalResult = operation(totalResult, result);
            }

            return totalResult;
        }

		public static IEnumerable<ICANSpecFeatureSet> getDependentFeartures(ICANSpecFeatureSet featureSet, Dictionary<short, ICANSpecFeatureSet> allFeatureSets)
		{
            List<ICANSpecFeatureSet> result = new List<ICANSpecFeatureSet>();
            // Only non-blank keys starting with FeatureSet count, and the item's Value holds the
            // referenced set's ID; for example, the value "12" picks allFeatureSets[12].
            foreach (string key in featureSet.Features.Keys)
			{
                if (!string.IsNullOrWhiteSpace(key) && key.StartsWith("FeatureSet"))
				{
                    ICANSpecFeatureSetItem item = featureSet.Features[key];
                    try
					{
                        // A value that is not a valid short throws, and the empty catch skips that
                        // key, so "abc" or "70000" adds nothing.
                        short id = short.Parse(item.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture);
                        // IDs missing from the dictionary are skipped.
                        if (allFeatureSets.ContainsKey(id))
						{
                            result.Add(allFeatureSets[id]);
                        }
					}
                    catch
					{}
				}
			}

            return result;
		}
    }
}
