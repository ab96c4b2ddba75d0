/*
 * A record holding one LaTeX line, with an optional note and side LaTeX that both default to
 * empty.
 */
namespace PolynomialFactorization;

public sealed record SolutionLine(
string Latex,
string Note = "",
string SideLatex = ""
);
