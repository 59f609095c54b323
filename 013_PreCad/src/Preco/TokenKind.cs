/*
 * Token categories: Unknown, Identifier, Number and String.
 */
using System;

namespace PreCad.Preco;

enum TokenKind {
    Unknown,
    Identifier,
    Number,
    String,
}
