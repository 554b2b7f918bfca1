/*
 * A generic clone contract that returns the copy typed as T rather than object.
 */
using System;

internal interface ICloneable<T> {

    T Clone();
}
