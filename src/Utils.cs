/*
 * Coroutine helpers and comparers for a Unity program. CoroutineWithData and RunThrowingIterator
 * each advance a wrapped enumerator one step at a time inside a try/catch, then yield that step's
 * value back to Unity, so an exception can go to a handler and the wrapper then stops.
 * CoroutineWithData also keeps the latest yielded value in result. RaycastHitSorter orders hits by
 * distance from a chosen point, and EntityPositionSorter orders entities by world position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;


public class CoroutineWithData {
    public Coroutine coroutine { get; private set; }
    public object result;
    public IEnumerator target;
    public Action<Exception> errorHandler;

    public CoroutineWithData(MonoBehaviour owner, IEnumerator target, Action<Exception> errorHandler = null) {
        this.errorHandler = errorHandler;
        this.target = target;
        coroutine = owner.StartCoroutine(Run());
    }
    /// <summary>
    /// The value is captured inside the try and yielded outside it, because C# does not allow yield
    /// return inside a try block that has a catch clause.
    /// </summary>
    private IEnumerator Run() {
        while (true) {
            object current;
            try {
                if (!target.MoveNext()) {
                    break;
                }
                current = target.Current;
                // After the target yields 1 and then "done", result holds "done".
                result = current;
            }
            catch (Exception exception) {
                // With no handler, the exception is rethrown and escapes to Unity, which ends this
                // coroutine.
                if (errorHandler == null) throw;
                errorHandler(exception);
                yield break;
            }

            yield return current;
        }
    }
}

public static class CoroutineUtils {

    /// <summary>
    /// Like StartCoroutine, rethrows exceptions in the enumerator to the provided error
    /// handle. The supplied enumerator will have its exceptions caught, rethrown
    /// in error handler (which stops the enumerator).
    /// </summary>
    public static Coroutine StartThrowingCoroutine(this MonoBehaviour monoBehaviour,
        IEnumerator enumerator, Action<Exception> errorHandler) {
        return monoBehaviour.StartCoroutine(RunThrowingIterator(enumerator, errorHandler));
    }

    public static IEnumerator RunThrowingIterator(IEnumerator enumerator, Action<Exception> errorHandler) {
        while (true) {
            object current;
            try {
                bool result = enumerator.MoveNext();
                if (!result) {
                    yield break;
                }

                current = enumerator.Current;
            }
            catch (Exception exception) {
                // The exception is logged before the handler runs, and the iteration then ends.
                Debug.LogException(exception);
                errorHandler(exception);
                yield break;
            }

            yield return current;
        }
    }
}

public class RaycastHitSorter : IComparer <RaycastHit> {
    
    /// <summary>
    /// Set this to the ray's origin before sorting, since each hit is compared by its straight-line
    /// distance to this point.
    /// </summary>
    public Vector3 rayCasrSource;
    
    public int Compare(RaycastHit x, RaycastHit y) {
        float distance1 = Vector3.Distance(x.point, rayCasrSource);
        float distance2 = Vector3.Distance(y.point, rayCasrSource);
        return distance1.CompareTo(distance2);
    }
    
}

public class EntityPositionSorter : IComparer<Entity> {
    
    /// <summary>
    /// Comparison is by x, then y, then z: (1,5,0) sorts before (2,0,0) because x decides, and y is
    /// compared only when the x values are equal.
    /// </summary>
    public int Compare(Entity x, Entity y) {
        Vector3 xPosition = x.transform.position;
        Vector3 yPosition = y.transform.position;
        if (xPosition.x < yPosition.x) {
            return -1;
        } else if (xPosition.x == yPosition.x) {
            if (xPosition.y < yPosition.y) {
                return -1;
            } else if (xPosition.y == yPosition.y) {
                if (xPosition.z < yPosition.z) {
                    return -1;
                } else if (xPosition.z == yPosition.z) {
                    return 0; // all equal
                } else {
                    return 1; // Z greater
                }
            } else {
                return 1; // Y greater
            }
        } else {
            return 1; // X greater
        }
    }
}
