/*
 * Lists six comparison operators: equal, not equal and four orderings.
 */
using UnityEngine;

public enum ComparisonType { Equals, NotEquals, Greater, GreaterEquals, Less, LessEquals}
