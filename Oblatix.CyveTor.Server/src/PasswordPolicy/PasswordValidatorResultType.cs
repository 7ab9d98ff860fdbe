/*
 * Outcome of a password check: Ok, or the single rule that failed.
 */
namespace Oblatix.CyveTor.Server.PasswordPolicy;

public enum PasswordValidatorResultType
{
	Ok,
	TooShort,
	MissingCharacterGroups,
	ContainsForbiddenPattern,
	TooLong
}
