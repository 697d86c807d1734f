/*
 * Runs async functions to completion synchronously through a JoinableTaskFactory on a fresh
 * JoinableTaskContext per call, blocking the caller and returning the result in the generic form.
 */
using Microsoft.VisualStudio.Threading;

namespace Daldatra.Shared.Primitives.Helpers;

public static class TaskHelper
{
    public static void RunAsJoinableTask(Func<Task> func)
    {
        using var joinableTaskContext = new JoinableTaskContext();
        joinableTaskContext.Factory.Run(func);
    }

    public static T RunAsJoinableTask<T>(Func<Task<T>> func)
    {
        using var joinableTaskContext = new JoinableTaskContext();
        return joinableTaskContext.Factory.Run(func);
    }
} 
