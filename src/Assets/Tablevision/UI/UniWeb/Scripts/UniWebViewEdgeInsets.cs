/*
 * Holds four integer screen insets and compares them by value, so == and != test field equality
 * rather than reference identity.
 */
using UnityEngine;

[System.Serializable]
public class UniWebViewEdgeInsets {

    public int top;
    public int left;
    public int bottom;
    public int right;

    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight) 
    {
        top = aTop;
        left = aLeft;
        bottom = aBottom;
        right = aRight;
    }

    public override int GetHashCode() {
        // The hash is the sum of the fields, so equal insets get equal hashes; (1,2,3,4) and
        // (4,3,2,1) both give 10.
        return (top + left + bottom + right).GetHashCode();
    }

    public override bool Equals(object obj) {
        // Because of the exact type check, an instance of a derived type never equals a base
        // instance.
        if (obj == null || GetType() != obj.GetType()) {
            return false;
        }
        
        UniWebViewEdgeInsets inset = (UniWebViewEdgeInsets)obj;

        return top == inset.top 
                && left == inset.left 
                && bottom == inset.bottom 
                && right == inset.right;
    }

    public static bool operator == (UniWebViewEdgeInsets inset1, UniWebViewEdgeInsets inset2) {
        // The static object.Equals returns true when both are null and false when only one is,
        // then calls the override.
        return Equals(inset1, inset2);
    }

    public static bool operator != (UniWebViewEdgeInsets inset1, UniWebViewEdgeInsets inset2) {
        return !Equals(inset1, inset2);
    }
}
