/*
 * Names the kinds of JSON value.
 */
using System;

namespace System.Json
{
    public enum JsonType
    {
        String, Number, Object, Array, Boolean
    }
}
