using System;

/// <summary>
/// A job posted to an IOService.
/// </summary>
public delegate void JobDelegate();

/// <summary>
/// Raised by IOService when a job throws.
/// </summary>
public delegate void on_exception_delegate(Job job, string msg, Exception e);
