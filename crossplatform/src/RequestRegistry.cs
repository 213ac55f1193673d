using System;
using System.Threading.Tasks;

class PendingRequest {
    private long _id;
    private string _name;
    private string _detail;
    private TaskCompletionSource<Span2> _completionSource;
    private Task<Span2> _task;

    internal static PendingRequest Create(long id, string name, string detail) {
        PendingRequest request = new PendingRequest { _id = id, _name = name, _detail = detail, _completionSource = new TaskCompletionSource<Span2>() };
        // Cached so callers observe the same task that Complete and Fail settle.
        request._task = request._completionSource.Task;
        return request;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal string Summary() {
        return string.Format(global::Module.aa<string>(881219064), _id, _name, _detail);
    }

    internal void Fail(Exception exception) {
        _completionSource.SetException(exception);
    }

    internal void Complete(Span2 result) {
        _completionSource.SetResult(result);
    }

    internal TaskStatus WaitForStatus() {
        // Blocks the calling thread until completed or failed; a failed task makes Wait throw
        // AggregateException instead of returning a status.
        _task.Wait();
        return _task.Status;
    }

    internal Span2 GetResult() {
        return _task.Result;
    }
}

class RequestRegistry {
    private object _sync;
    private System.Collections.Generic.Dictionary<long, PendingRequest> _pending;
    private bool _isShutdown;
    private string _shutdownMessage;
    private string _localizedShutdownMessage;

    internal RequestRegistry() {
        _sync = new object();
        _pending = new System.Collections.Generic.Dictionary<long, PendingRequest>();
        _isShutdown = false;
        _shutdownMessage = null;
        _localizedShutdownMessage = null;
    }

    internal PendingRequest Register(long id, string name, string detail) {
        lock (_sync) {
            if (_isShutdown)
                throw new ChunkException(_localizedShutdownMessage);
            var request = PendingRequest.Create(id, name, detail);
            // Dictionary.Add throws on a duplicate id, so an id cannot be registered again while
            // it is still pending.
            _pending.Add(id, request);
            return request;
        }
    }

    internal bool Complete(long id, Span2 result) {
        lock (_sync) {
            PendingRequest request;
            if (!_pending.TryGetValue(id, out request)) {
                return false;
            }
            // Removed before completion so the id can be reused and a second reply for it returns
            // false instead of completing twice.
            _pending.Remove(id);
            request.Complete(result);
            return true;
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal void Shutdown(CallRecord reason) {
        var logPrefix = syrinex.logger.Logger.GetLogPrefix();
        var message = global::Module.ad<string>(-1569560570) + reason.ToString();
        var locMessage = global::Module.z<string>(431002687) + reason.ToString();

        lock (_sync) {
            // Setting the flag under the same lock as Register means no request can be added after
            // this point and escape the failure loop below.
            _isShutdown = true;
            _shutdownMessage = message;
            _localizedShutdownMessage = locMessage;
            syrinex.logger.Logger.Info3(logPrefix, global::Module.ac<string>(-2059979032) + _pending.Count.ToString() + global::Module.aa<string>(-231624596) + reason.ToString());
            // Entries are removed from the dictionary after failing, so a later Complete for the
            // same id finds none and returns false.
            foreach (var entry in _pending) {
                var request = entry.Value;
                syrinex.logger.Logger.Info3(logPrefix, global::Module.r<string>(1998590186) + request.Summary() + global::Module.ab<string>(-726181417));
                var exception = new ChunkException(message);
                request.Fail(exception);
            }
            _pending.Clear();
        }
    }

    internal bool IsShutdown() {
        lock (_sync) {
            return _isShutdown;
        }
    }
}
