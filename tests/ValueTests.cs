/*
 * Tests ControlValue conversions and ValueRef reads and writes through member paths and exposed
 * variables. A Holder component exposes one float as variable 0 and nests a serializable Inner
 * with an int. ComponentMemberPath objects are built by setting their private root and path fields
 * through reflection. The paths then read, write and add to the holder's fields. ExposedVarRef's
 * private fields are set through SceneKit.Set to reach the holder by index. A ValueRef is also
 * read with no source at all, to see what it returns.
 */
using MiraRo.Host.Scenes;
using MiraRo.Reflection;
using UnityEngine;
using Xunit;

namespace MiraRo.Tests
{
    public class ValueTests
    {
        /// <summary>
        /// Exposes only index 0, as "level"; any other index leaves value and id untouched, which
        /// the test reads as a missing variable.
        /// </summary>
        private class Holder : MonoBehaviour, IVariableProvider
        {
            public float level = 2.5f;
            public Inner inner = new Inner();

            public void GetExposedVariable(int index, ref ControlValue value, ref string id)
            {
                if (index == 0) { value = level; id = "level"; }
            }
        }
        /// <summary>
        /// Serializable so the member path can go through the inner field to count.
        /// </summary>
        [System.Serializable]
        private class Inner
        {
            public int count = 4;
        }

        [Fact]
        public void ControlValueConvertsBetweenItsForms()
        {
            ControlValue half = 0.5f;
            // The bool form flips at 0.5: 0.5 reads true and 0.49 false.
            Assert.True(half.Bool);
            Assert.False(((ControlValue)0.49f).Bool);
            // Half values round to the even integer: 2.5 gives 2 and 3.5 gives 4.
            Assert.Equal(2, ((ControlValue)2.5f).Digital);
            Assert.Equal(4, ((ControlValue)3.5f).Digital);
            Assert.Equal(ControlValueType.Digital, ((ControlValue)3).PreferredValueType);
            Assert.Equal(ControlValueType.Bool, ((ControlValue)true).PreferredValueType);
            Assert.True((ControlValue)1 == (ControlValue)true);

            var v = new ControlValue(0.7f, ControlValueType.Analog);
            // Writing Bool false on an analog value sets Analog to 0 but keeps Analog as the
            // preferred type.
            v.Bool = false;
            Assert.Equal(0f, v.Analog);
            Assert.Equal(ControlValueType.Analog, v.PreferredValueType);
        }

        [Fact]
        public void ValueRefReadsAndWritesByMemberPath()
        {
            TestHost.Boot();
            var holder = new GameObject("holder").AddComponent<Holder>();
            var source = Path(holder, "level");
            var valueRef = new ValueRef { type = ValueRefType.Variable, valueSource = source };

            Assert.True(valueRef.Exists());
            Assert.Equal(2.5f, valueRef.GetAsFloat());

            source.SetValue(1f);
            Assert.Equal(1f, holder.level);
            // Additive adds to the current value: 1 + 2 = 3.
            source.SetValue(2f, additive: true);
            Assert.Equal(3f, holder.level);

            var nested = Path(holder, "inner.count");
            Assert.Equal(typeof(int), nested.GetValueType());
            Assert.Equal(4f, new ValueRef { type = ValueRefType.Variable, valueSource = nested }.GetAsFloatOrDefault());

            // An exposed variable exists while it holds 0; an index the provider lacks does not.
            holder.level = 0;
            var exposed = new ExposedVarRef();
            SceneKit.Set(exposed, "target", new UnityEssentials.ObjectReference<IVariableProvider>(holder));
            Assert.True(new ValueRef { type = ValueRefType.ExposedVariable, exposedVariable = exposed }.Exists());
            // Holder exposes no index 1, so the same reference now does not exist.
            SceneKit.Set(exposed, "variableIndex", 1);
            Assert.False(new ValueRef { type = ValueRefType.ExposedVariable, exposedVariable = exposed }.Exists());

            // A None reference has no value, so GetAsFloat returns null rather than 0.
            Assert.Null(new ValueRef { type = ValueRefType.None }.GetAsFloat());
            // A ValueProvider reference with no provider set falls back to the given default, 7.
            Assert.Equal(7f, new ValueRef { type = ValueRefType.ValueProvider }.GetAsFloatOrDefault(7f));
        }

        /// <summary>
        /// Both fields are declared on the generic base MemberPath&lt;Component&gt;, so they are
        /// looked up on that type, not on ComponentMemberPath.
        /// </summary>
        private static ComponentMemberPath Path(Component root, string path)
        {
            var memberPath = new ComponentMemberPath();
            typeof(MemberPath<Component>).GetField("root", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(memberPath, root);
            typeof(MemberPath<Component>).GetField("path", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(memberPath, path);
            return memberPath;
        }
    }
}
