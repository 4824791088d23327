/*
 * An attribute for inspector property drawers that names a controlling field. The constructor used
 * adds one condition: a bool, a float threshold with a direction, or a SpatialSettingsType to show
 * on. Conditions that are not set keep their defaults.
 */
using System;
using UnityEngine;
 
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)] 
public class ConditionalHideAttribute : PropertyAttribute
{
       //The name of the bool field that will be in control
       public string ConditionalSourceField = string.Empty;
       //TRUE = Hide in inspector / FALSE = Disable in inspector 
       public bool HideInInspector = false;

  public bool HideWhen;
  public bool HideWhenGreater;
  public float HideComparison;
  public SpatialSettingsType ShowWhenType;

 public ConditionalHideAttribute(string conditionalSourceField)
 {
 	ConditionalSourceField = conditionalSourceField;
 	HideInInspector = false;
 }
  /// <summary>
  /// HideInInspector defaults to true in the bool, float and type constructors but is false in the
  /// name-only one.
  /// </summary>
  public ConditionalHideAttribute(string conditionalSourceField, bool hideWhen, bool hideInInspector = true)
  {
 	ConditionalSourceField = conditionalSourceField;
 	HideInInspector = hideInInspector;
  HideWhen = hideWhen;
  }

   public ConditionalHideAttribute(string conditionalSourceField, float hideComparison, bool whenGreater, bool hideInInspector = true)
  {
 	ConditionalSourceField = conditionalSourceField;
 	HideInInspector = hideInInspector;
  HideComparison = hideComparison;
  HideWhenGreater = whenGreater;
  }

   public ConditionalHideAttribute(string conditionalSourceField, SpatialSettingsType showIfEqualsType, bool hideInInspector = true)
  {
 	ConditionalSourceField = conditionalSourceField;
 	HideInInspector = hideInInspector;
  ShowWhenType = showIfEqualsType;
  }
}
