// Stands in for the Anti-Cheat Toolkit's ObscuredTypes: each converts to and from its plain type and keeps the value
// as it is (nothing hidden).
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt
    {
        private readonly int _value;

        private ObscuredInt(int value)
        {
            _value = value;
        }

        public static implicit operator ObscuredInt(int value) => new ObscuredInt(value);

        public static implicit operator int(ObscuredInt value) => value._value;

        public override string ToString() => _value.ToString();
    }

    public struct ObscuredFloat
    {
        private readonly float _value;

        private ObscuredFloat(float value)
        {
            _value = value;
        }

        public static implicit operator ObscuredFloat(float value) => new ObscuredFloat(value);

        public static implicit operator float(ObscuredFloat value) => value._value;

        public override string ToString() => _value.ToString();
    }

    public struct ObscuredBool
    {
        private readonly bool _value;

        private ObscuredBool(bool value)
        {
            _value = value;
        }

        public static implicit operator ObscuredBool(bool value) => new ObscuredBool(value);

        public static implicit operator bool(ObscuredBool value) => value._value;

        public override string ToString() => _value.ToString();
    }

    [Serializable]
    public sealed class ObscuredString
    {
        private readonly string _value;

        private ObscuredString(string value)
        {
            _value = value;
        }

        public static implicit operator ObscuredString(string value) => value == null ? null : new ObscuredString(value);

        public static implicit operator string(ObscuredString value) => value?._value;

        public override string ToString() => _value;
    }

    public struct ObscuredVector3
    {
        private readonly UnityEngine.Vector3 _value;

        private ObscuredVector3(UnityEngine.Vector3 value)
        {
            _value = value;
        }

        public static implicit operator ObscuredVector3(UnityEngine.Vector3 value) => new ObscuredVector3(value);

        public static implicit operator UnityEngine.Vector3(ObscuredVector3 value) => value._value;
    }
}
