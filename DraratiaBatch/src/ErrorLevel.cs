/*
 * Numeric result codes, with zero for success and 255 for an unknown failure.
 */
namespace LannoLor
{
	enum ErrorLevel
	{
		Success = 0,
		DraratiaError = 10,
		InputError = 20,
		WorkError = 30,
		Unknown = 255
	}
}
