/*
 * Tests the config value types without starting the plugin. ObservableValue is checked for its
 * notification rules and JSON population of an existing EditorConfig is checked to reach its value
 * listeners. Content-based hashing is checked to decide whether MutableValue accepts a new struct.
 * The file also covers FloatGradient evaluation for each interpolation type and the listener calls
 * of SolvarenObservableList, and ends with the link and cast wrappers and AnimationLayout.
 */
using System.Collections.Generic;
using BelbeVo.Rendering;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BelbeVo.Tests
{
    public class CoreValueTests
    {
        [Fact]
        public void ObservableValueNotifiesByItsRules()
        {
            var value = new ObservableValue<int>();
            var seen = new List<(int, ObservableValueState)>();
            var owner = new object();
            // No call yet because nothing has been set; the late listener below, by contrast, is
            // called at once with the current value.
            value.AddStateListener((v, s) => seen.Add((v, s)), owner);
            Assert.Empty(seen);

            // Trace: setting 1 notifies Final, and setting 1 again is a duplicate and stays
            // silent. Setting 2 comes from the listener's own owner, so that listener is not told.
            // Previewing 3 is reported as Preview, and cancelling falls back to the stored 2 as
            // Final.
            value.SetValue(1, this);
            value.SetValue(1, this);
            value.SetValue(2, owner);
            value.PreviewValue(3, this);
            value.CancelPreview(this);

            Assert.Equal(new[] { (1, ObservableValueState.Final), (3, ObservableValueState.Preview), (2, ObservableValueState.Final) }, seen);
            var late = new List<int>();
            // A listener added with a null owner after a value exists receives the current value,
            // 2, at once.
            value.AddStateListener((v, _) => late.Add(v), null);
            Assert.Equal(new[] { 2 }, late);
        }

        [Fact]
        public void ConverterFillsTheExistingValue()
        {
            var config = new EditorConfig();
            var heard = 0f;
            // Attached before the JSON is applied, so heard becoming 0.75 shows that the value
            // object already in the config was set.
            config.EditorUIScale.AddStateListener((v, _) => heard = v, this);

            var loaded = JObject.Parse(@"{""EditorUIScale"": 0.75}");
            Newtonsoft.Json.JsonConvert.PopulateObject(loaded.ToString(), config);

            Assert.Equal(0.75f, config.EditorUIScale.Value);
            Assert.Equal(0.75f, heard);
            // SerializeObject writes the observable back as a plain float under its property name.
            Assert.Equal(0.75f, ConfigUtils.SerializeObject(config).Value<float>("EditorUIScale"));
        }

        [Fact]
        public void HashCodeGenHashesListsInsideStructsByContent()
        {
            // Each call builds a new list, so any equality between two results must come from the
            // list contents and not from the reference.
            FloatGradient Curve(float value) => new FloatGradient
            {
                controlPoints = new List<FloatGradient.ControlPoint> { new(0f, 0f), new(1f, value) }
            };
            var mutable = new MutableValue<FloatGradient>(Curve(1f));

            Assert.Equal(HashCodeGen.Generate(Curve(1f)), HashCodeGen.Generate(Curve(1f)));
            // TrySetValue returns false for a value whose content equals the current one, even
            // though its list is a new instance.
            Assert.False(mutable.TrySetValue(Curve(1f)));
            Assert.True(mutable.TrySetValue(Curve(2f)));
            // A null value hashes to 0.
            Assert.Equal(0, HashCodeGen.Generate<string>(null));
        }

        [Fact]
        public void FloatGradientEvaluatesEachInterpolation()
        {
            // Control points map time 0.2 to 1 and time 0.6 to 3.
            var points = new List<FloatGradient.ControlPoint> { new(0.2f, 1f), new(0.6f, 3f) };
            var constant = new FloatGradient { interpolationType = InterpolationType.Constant, controlPoints = points };
            var linear = new FloatGradient { interpolationType = InterpolationType.Linear, controlPoints = points };
            var ease = new FloatGradient { interpolationType = InterpolationType.Ease, controlPoints = points };

            // Constant keeps the earlier value up to the next point, and the step happens exactly
            // at 0.6.
            Assert.Equal(1f, constant.Evaluate(0.59f));
            Assert.Equal(3f, constant.Evaluate(0.6f));
            // t = (0.4 − 0.2) / (0.6 − 0.2) = 0.5, so the result is 1 + 0.5·2 = 2.
            Assert.Equal(2f, linear.Evaluate(0.4f), 4);
            // At 0.3, t = 0.25; 1 + 2·(3·0.25² − 2·0.25³) = 1 + 2·0.15625 = 1.3125.
            Assert.Equal(1.3125f, ease.Evaluate(0.3f), 4);
            // Times outside the points return the first or last value.
            Assert.Equal(1f, linear.Evaluate(-5f));
            Assert.Equal(3f, linear.Evaluate(5f));
            // A gradient with no points evaluates to 0, while One evaluates to 1.
            Assert.Equal(0f, default(FloatGradient).Evaluate(0.5f));
            Assert.Equal(1f, FloatGradient.One.Evaluate(0.5f));
        }

        [Fact]
        public void ObservableListReplacesItsContentsFromItself()
        {
            var list = new SolvarenObservableList<string>();
            var calls = new List<int>();
            // The listener is called at once with the empty list, which gives the first recorded
            // count, 0.
            list.AddStateListener(items => calls.Add(items.Count));
            list.AddFrom(new[] { "a", "b" });

            // Copying from its own Items must keep both items, which gives one call with a count
            // of 2.
            list.CopyFrom(list.Items);
            // Removing an absent item makes no call, which is why only four counts are recorded.
            list.RemoveItem("missing");
            list.RemoveItem("a");

            Assert.Equal(new[] { "b" }, list.Items);
            Assert.Equal(new[] { 0, 2, 2, 1 }, calls);
        }

        [Fact]
        public void LinkKeepsItsInitialValueAndCastReleasesItsListeners()
        {
            // The constructor's value is kept as Value.
            Assert.Equal(5, new ObservableValueLink<int>(5).Value);

            var source = new ObservableValue<string>();
            var cast = new ObservableValueCast<string, object>(source);
            var heard = new List<object>();
            StateListenerDelegate<object> listener = (v, _) => heard.Add(v);
            cast.AddStateListener(listener, null);
            source.SetValue("a", this);
            // After removal, the cast no longer forwards source changes to this listener, so "b"
            // is never heard.
            cast.RemoveStateListener(listener);
            source.SetValue("b", this);

            Assert.Equal(new object[] { "a" }, heard);
        }

        [Fact]
        public void AStripOfFramesIsAnimated()
        {
            // A layout built with these arguments counts as animated, while NoAnimation does not.
            Assert.True(new AnimationLayout(4, 4, 1, 0.1f).IsAnimated());
            Assert.False(AnimationLayout.NoAnimation.IsAnimated());
        }
    }
}
