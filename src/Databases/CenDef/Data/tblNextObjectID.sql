INSERT [dbo].[tblNextObjectID] ([nNewQueryID]) VALUES (1)
