/*
 * Exposes one initially empty, get-only but mutable list of ITextDecorationLayer instances.
 */
using System.Collections.Generic;
using TextEditor.Model;

namespace TextEditor.Services
{
	class DecorationLayersService
	{
		public List<ITextDecorationLayer> DecorationLayers { get; } = new List<ITextDecorationLayer>();
	}
}
