/*
 * Declares a parameterless GUIDelegate, Action delegates of two to five parameters and Func
 * delegates of zero to four. Inside Talnelio.Common these generic names bind to these types rather
 * than System's, and the two are not interchangeable.
 */
using System;

namespace Talnelio.Common
{
    public delegate void GUIDelegate();

    public delegate void Action<T1, T2>(T1 p0, T2 p1);

    public delegate void Action<T1, T2, T3>(T1 p0, T2 p1, T3 p2);

    public delegate void Action<T1, T2, T3, T4>(T1 p0, T2 p1, T3 p2, T4 p3);

    public delegate void Action<T1, T2, T3, T4, T5>(T1 p0, T2 p1, T3 p2, T4 p3, T5 p4);

    public delegate TResult Func<TResult>();

    public delegate TResult Func<T, TResult>(T p0);

    public delegate TResult Func<T1, T2, TResult>(T1 p0, T2 p1);

    public delegate TResult Func<T1, T2, T3, TResult>(T1 p0, T2 p1, T3 p2);

    public delegate TResult Func<T1, T2, T3, T4, TResult>(T1 p0, T2 p1, T3 p2, T4 p3);

}
