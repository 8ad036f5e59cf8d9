/*
 * Copies and compares properties between two objects by reflection, matching on property name and
 * exact property type of the runtime objects. The model classes' FillFromContract and ToContract
 * methods use CopySimpleProperties to move values between local models and contracts.
 * GetDifferences uses the same matching to report which paired properties hold unequal values.
 * Both methods build a name-to-property map of the source and walk the destination's properties. A
 * property present on only one side, or typed differently on each side, is skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DorveRex.Core.LocalModel
{
    /// <summary>
    /// Being abstract, it cannot be instantiated; callers use its static methods directly.
    /// </summary>
    public abstract class ModelHelper
    {
        /// <summary>
        /// The new() constraints require both types to have public parameterless constructors. When
        /// propertiesToUpdate is null every matched property is copied; otherwise only names found
        /// by List.Contains are, compared case-sensitively. A Guid? on one side and a Guid on the
        /// other do not match, so callers assign such values by hand.
        /// </summary>
        public static void CopySimpleProperties<SRC, DEST>(SRC source, DEST destination, List<string> propertiesToUpdate = null)
            where SRC : new()
            where DEST : new()
        {
            // Uses the runtime types, so properties declared on a class derived from SRC or DEST
            // take part as well.
            var sourceProps = source.GetType().GetRuntimeProperties().ToDictionary(p => p.Name);
            // IsByRef is true only for ref-typed properties, so this filter keeps ordinary
            // class-typed properties such as lists along with strings and value types.
            var properties = destination.GetType().GetRuntimeProperties()
                .Where(p => !p.PropertyType.IsByRef || p.PropertyType == typeof(string));

            foreach (var prop in properties)
            {
                if ((propertiesToUpdate == null || propertiesToUpdate.Contains(prop.Name)) && sourceProps.ContainsKey(prop.Name) && sourceProps[prop.Name].PropertyType == prop.PropertyType)
                {
                    // The value is assigned as it is, so a list or other reference-typed value
                    // ends up referenced by both objects.
                    prop.SetValue(destination, sourceProps[prop.Name].GetValue(source));
                }
            }
        }

        /// <summary>
        /// Returns the names of destination properties whose paired source value differs, in the
        /// order the destination's properties are enumerated; an empty list means every paired
        /// value is equal.
        /// </summary>
        internal static List<string> GetDifferences<SRC, DEST>(SRC source, DEST destination)
        {
            var differences = new List<string>();
            var sourceProps = source.GetType().GetRuntimeProperties().ToDictionary(p => p.Name);
            var properties = destination.GetType().GetRuntimeProperties()
                .Where(p => !p.PropertyType.IsByRef || p.PropertyType == typeof(string));
            foreach (var prop in properties)
            {
                if (sourceProps.ContainsKey(prop.Name) && sourceProps[prop.Name].PropertyType == prop.PropertyType)
                {
                    //compare 
                    var destVal = prop.GetValue(destination);
                    var sourceVal = sourceProps[prop.Name].GetValue(source);
                    var checkManuallyDone = false;

                    //check for generic IEnumerable to perform sequence equals
                    if (!(destVal is string) && destVal is IEnumerable && destVal.GetType().IsGenericType)
                    {
                        // For a List<int> value this gives [int], which closes SequenceEqual<int>
                        // below.
                        var genArguments = destVal.GetType().GenericTypeArguments;
                        // Only two-parameter overloads are kept, which leaves out the one taking
                        // an equality comparer, so elements use their default comparison.
                        var equalsMethods = typeof(Enumerable).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                            .Where(m => m.Name == "SequenceEqual" && m.GetParameters().Count() == 2).ToList();
                        var equalsMethod = equalsMethods.FirstOrDefault();

                        if (equalsMethod != null && genArguments != null)
                        {
                            equalsMethod = equalsMethod.MakeGenericMethod(genArguments);
                            // SequenceEqual throws when sourceVal is null, so a null source list
                            // against a filled destination list is reported as a difference directly.
                            var listResult = sourceVal == null ? (object)false : equalsMethod.Invoke(null, new object[] { destVal, sourceVal });
                            // A difference is recorded only when the call returns false; true
                            // means both sequences hold equal elements in the same order.
                            if (listResult is bool && !(bool)listResult)
                            {
                                differences.Add(prop.Name);
                            }

                            checkManuallyDone = true;
                        }
                    }

                    //normal equals
                    if (!checkManuallyDone)
                    {
                        // Equals cannot be called on a null destination value, so nulls are
                        // handled separately: null against null is equal, while null against any
                        // value is a difference.
                        if (destVal != null)
                        {
                            // Boxed value types compare by value, so 3 against 4 is a difference
                            // while two boxed 3s are equal; reference types use whatever Equals
                            // they define.
                            if (!destVal.Equals(sourceVal))
                            {
                                differences.Add(prop.Name);
                            }
                        }
                        else if (sourceVal != null)
                        {
                            differences.Add(prop.Name);
                        }
                    }
                }
            }
            return differences;
        }
    }
}
