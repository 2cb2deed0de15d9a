/*
 * A marker attribute with no members, allowed on every target kind.
 */
using System;

[AttributeUsage(AttributeTargets.All)]
public class DisableAtStart : Attribute
{
}
