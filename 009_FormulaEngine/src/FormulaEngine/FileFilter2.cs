namespace FormulaEngine
{
	internal interface FileFilter2
	{
		bool Accept(FileEntry2 dir, string name);
	}
}
