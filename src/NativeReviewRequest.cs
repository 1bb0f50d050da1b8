/*
 * RequestReview is an empty static method; calling it does nothing.
 */
using UnityEngine;

public class NativeReviewRequest {
    public static void RequestReview() {
    }
}
