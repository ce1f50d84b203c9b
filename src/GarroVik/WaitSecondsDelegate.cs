/*
 * Parameterless callback that returns a Boolean result to its caller.
 */
using System;

namespace GarroVik
{
    public delegate Boolean WaitSecondsDelegate();
}
