/*
 * Carries a success flag together with an optional failure reason: success means the reason is
 * null, so any string, even an empty one, marks a failure, and the implicit conversions and
 * true/false operators let it stand in for bool.
 */
using System.Diagnostics.CodeAnalysis;

namespace Privobex.BuildMaster.DataModels;

public readonly struct AnnotatedBool
{
    public AnnotatedBool( string failureReason )
    {
        this.FailureReason = failureReason;
    }

    public AnnotatedBool( bool success )
    {
        // A false value gets an empty reason so it still counts as a failure without any text.
        this.FailureReason = success ? null : string.Empty;
    }

    public static implicit operator AnnotatedBool( bool value ) => new( value );
    public static implicit operator bool( AnnotatedBool value ) => value.Success;
    public static bool operator true( AnnotatedBool value ) => value.Success;
    public static bool operator false( AnnotatedBool value ) => !value.Success;

    public string FailureReason { get; }

    [MemberNotNullWhen( false, nameof( FailureReason ) )]
    public bool Success => this.FailureReason == null;

    public override string ToString()
    {
        // An empty reason falls back to printing the Success value.
        if( !string.IsNullOrEmpty( this.FailureReason ) )
            return this.FailureReason;

        return this.Success.ToString();
    }
}
