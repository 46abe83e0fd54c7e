/*
 * Marks a converter class with its source and target types. The constructor keeps neither type,
 * and only ParameterType can be read back.
 */
using System;

namespace DravaRo.Client.Converters
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ValueConversionAttribute : Attribute
    {
        public ValueConversionAttribute(Type input, Type output)
        {
        }

        public Type ParameterType { get; set; }
    }
}
