/*
 * Holds feature conditions keyed by name and checks a mapping against them. CheckFeatures folds
 * four version checks with the set's Operator, starting from that operator's identity value. A
 * feature the set doesn't define also yields the identity value. The static AllFeaturesMatch
 * methods fold the results of several sets the same way, using a separate set operator.
 */
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class NORVOLINFileFeatureSet : ICANSpecFeatureSet
    {
        public Dictionary<string, ICANSpecFeatureSetItem> Features { get; set; } = new Dictionary<string, ICANSpecFeatureSetItem>();

        public Int16 ID { get; set; }
        public OperatorType Operator { get; set; }

        public ICANSpecFeatureSetItem GetFeatureItem(string featureName)
        {
            // Returns null for unknown names; CheckFeature relies on that to fall back to the
            // neutral value.
            if (this.Features.ContainsKey(featureName))
            {
                return this.Features[featureName];
            }
            return null;
        }


        public bool CheckFeatures(ICANSpecSensorMapping sensorMapping)
        {
            bool neutral = Operator.GetIdentityValue();
            bool result = neutral;
            var op = Operator.GetBoolOperation();

            // All four checks run, in this order, with no early exit; with an empty Features
            // dictionary the result is the identity value.
            result = op(result, CheckFeature<int>(CANSpecUtils.CANSpecFeatureKeys.StatisticsModuleVersion, sensorMapping.StatisticModuleVersion, neutral));
            result = op(result, CheckFeature<int>(CANSpecUtils.CANSpecFeatureKeys.TrackingVersion, sensorMapping.TrackingVersion, neutral));
            result = op(result, CheckFeature<int>(CANSpecUtils.CANSpecFeatureKeys.SplineVersion, sensorMapping.SplineVersion, neutral));
            result = op(result, CheckFeature<int>(CANSpecUtils.CANSpecFeatureKeys.PolygonVersion, sensorMapping.PolygonVersion, neutral));
            return result;
        }

        public bool CheckFeatures(ICANSpecTMIBMapping tmibMapping)
        {
            return true;// currently no TMIB features are implemented
        }

        private bool CheckFeature<TValue>(string featureName, DefinedValue<TValue> valueToCheck, bool neutralValue) where TValue : IConvertible, IComparable
        {
            var featureItem = GetFeatureItem(featureName);
            if ( featureItem != null)
                return featureItem.Matches(valueToCheck);
            return neutralValue;
        }


        public static bool AllFeaturesMatch(ICANSpecSensorMapping sensorMapping, IEnumerable<ICANSpecFeatureSet> featureSets, OperatorType setOperator)
        {
            // An empty list of sets always passes, whatever the operator; a non-empty one starts
            // from the operator's identity value.
            if (!featureSets.Any())
                return true;
            bool neutral = setOperator.GetIdentityValue();
            var op = setOperator.GetBoolOperation();


            bool result = neutral;
            foreach (var featureSet in featureSets)
            {
                result = op(result, featureSet.CheckFeatures(sensorMapping));
            }

            return result;

        }

        /// <summary>
        /// Each set's TMIB check returns true, so this folds only true values over the sets.
        /// </summary>
        public static bool AllFeaturesMatch(ICANSpecTMIBMapping tmibMapping, IEnumerable<ICANSpecFeatureSet> featureSets, OperatorType setOperator)
        {
            if (!featureSets.Any())
                return true;
            bool neutral = setOperator.GetIdentityValue();
            var op = setOperator.GetBoolOperation();


            bool result = neutral;
            foreach (var featureSet in featureSets)
            {
                result = op(result, featureSet.CheckFeatures(tmibMapping));
            }

            return result;

        }
    }
}
