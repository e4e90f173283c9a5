// Stand-in for the CuttingEdge.Conditions package, which the NuGet registry here does not serve.
using System;

namespace CuttingEdge.Conditions
{
    public static class Condition
    {
        public static Validator<T> Requires<T>(T value, string argumentName)
        {
            return new Validator<T>(value, argumentName);
        }
    }

    public class Validator<T>
    {
        readonly T value;
        readonly string argumentName;

        public Validator(T value, string argumentName)
        {
            this.value = value;
            this.argumentName = argumentName;
        }

        public Validator<T> IsNotNull()
        {
            if (value == null) throw new ArgumentNullException(argumentName);
            return this;
        }
    }
}
