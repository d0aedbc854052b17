namespace BelbeVo {
    public partial class SolvarenInputDevice {
        /// <summary>
        /// Features go by their XR names; a Vector2 axis adds ".x" or ".y", e.g. "Primary2DAxis.x".
        /// </summary>
        private partial class BoolFeatureWrapper {
            public string GetName() => _inputFeature.name;
        }

        private partial class FloatFeatureWrapper {
            public string GetName() => _inputFeature.name;
        }

        private partial class Vector2FeatureWrapper {
            public partial class ComponentValueGetter {
                public ComponentValueGetter(Vector2FeatureWrapper featureWrapper, int itemIndex, string suffix) {
                    _featureWrapper = featureWrapper;
                    _itemIndex = itemIndex;
                    _name = featureWrapper._inputFeature.name + "." + suffix;
                }
            }
        }
    }
}
