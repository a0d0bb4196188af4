/*
 * Reads mesh metadata, reads and writes texture metadata, and writes video metadata in the
 * protocol-buffer wire format, using protobuf-net's low-level ProtoReader and ProtoWriter inside a
 * TypeModel subclass. Each Read loops over field headers until the reader returns zero at the end
 * of the current message, and branches on the field number. It creates its target object the first
 * time one is needed, so a caller can pass null to build a new object or pass an existing one to
 * merge into. Each Write checks the exact runtime type, then emits fields in ascending number
 * order and leaves out nulls, zeros and false flags. Repeated fields are read by looping while the
 * next header has the same number, which matches Write emitting one header per element.
 */
using System;
using System.Collections.Generic;
using DataModel;
using ProtoBuf;
using ProtoBuf.Meta;

public sealed partial class DataModelSerializer : TypeModel
{
	/// <summary>
	/// Reads a mesh metadata message into __instance, creating it when null. The field numbers are:
	/// 1 meshName, 2 uniqueID, 3 ownerID, 4 isPublic, 5 isInDrawer, 6 useCount, 7 isTemplate, 8
	/// modificationDate, 9 tags, 10 meshType, then 11 to 29 and 31 to 39 for the remaining members,
	/// in the order the branches below show. Number 30, and any number above 39, goes to the skip
	/// branch. The result is never null, even for an empty message.
	/// </summary>
	private static DataModelMeshMetadata Read(DataModelMeshMetadata __instance, ProtoReader source)
	{
		// Holds the checked enum value between the range test and the assignment. If field 10
		// appears twice, the second value simply replaces the first.
		MeshType meshType = default(MeshType);
		int fieldNumber;
		// ReadFieldHeader returns zero at the end of the message or the current sub-item, which
		// ends the loop. Every branch ends in continue, so the next header is read. fieldNumber is
		// also reused below as a scratch integer; this is harmless because the loop condition
		// reassigns it before it is tested again.
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
		{
			// The chain tests numbers from 1 upward. A field is handled in the else branch of the
			// test that fails for its own number, so the body for field 1 sits at the very bottom
			// of the method.
			if (fieldNumber != 1)
			{
				if (fieldNumber != 2)
				{
					if (fieldNumber != 3)
					{
						if (fieldNumber != 4)
						{
							if (fieldNumber != 5)
							{
								if (fieldNumber != 6)
								{
									if (fieldNumber != 7)
									{
										if (fieldNumber != 8)
										{
											if (fieldNumber != 9)
											{
												if (fieldNumber != 10)
												{
													if (fieldNumber != 11)
													{
														if (fieldNumber != 12)
														{
															if (fieldNumber != 13)
															{
																if (fieldNumber != 14)
																{
																	if (fieldNumber != 15)
																	{
																		if (fieldNumber != 16)
																		{
																			if (fieldNumber != 17)
																			{
																				if (fieldNumber != 18)
																				{
																					if (fieldNumber != 19)
																					{
																						if (fieldNumber != 20)
																						{
																							if (fieldNumber != 21)
																							{
																								if (fieldNumber != 22)
																								{
																									if (fieldNumber != 23)
																									{
																										if (fieldNumber != 24)
																										{
																											if (fieldNumber != 25)
																											{
																												if (fieldNumber != 26)
																												{
																													if (fieldNumber != 27)
																													{
																														if (fieldNumber != 28)
																														{
																															if (fieldNumber != 29)
																															{
																																if (fieldNumber != 31)
																																{
																																	if (fieldNumber != 32)
																																	{
																																		if (fieldNumber != 33)
																																		{
																																			if (fieldNumber != 34)
																																			{
																																				if (fieldNumber != 35)
																																				{
																																					if (fieldNumber != 36)
																																					{
																																						if (fieldNumber != 37)
																																						{
																																							if (fieldNumber != 38)
																																							{
																																								if (fieldNumber != 39)
																																								{
																																									// Unknown numbers, 30 included, end up here. The
																																									// object is still created so the result stays
																																									// non-null, then SkipField discards the value
																																									// according to its wire type, so an unknown field
																																									// does not stop the read.
																																									if (__instance == null)
																																									{
																																										__instance = new DataModelMeshMetadata();
																																										// NoteObject registers the new object with the
																																										// reader's object tracking. It runs right after
																																										// construction, before any field is stored on the
																																										// object, and every creation branch below repeats
																																										// this pair of steps.
																																										ProtoReader.NoteObject(__instance, source);
																																									}
																																									source.SkipField();
																																									continue;
																																								}
																																								// Field 39, localisationsDescription, is a map sent
																																								// as repeated nested messages, one for each
																																								// key/value pair.
																																								if (__instance == null)
																																								{
																																									DataModelMeshMetadata instance = new DataModelMeshMetadata();
																																									ProtoReader.NoteObject(instance, source);
																																									__instance = instance;
																																								}
																																								DataModelMeshMetadata metadata = __instance;
																																								// When a dictionary already exists, entries are
																																								// added to it in place. original remembers that
																																								// reference, so the property is reassigned only when
																																								// a new dictionary had to be built.
																																								Dictionary<string, string> localisationsDescription = metadata.localisationsDescription;
																																								Dictionary<string, string> original = localisationsDescription;
																																								if (localisationsDescription == null)
																																								{
																																									localisationsDescription = new Dictionary<string, string>();
																																								}
																																								// Keeps the current number, so TryReadFieldHeader
																																								// below consumes the next header only when it
																																								// repeats this field. Any other number is left for
																																								// the outer loop to handle.
																																								fieldNumber = source.FieldNumber;
																																								do
																																								{
																																									ICollection<KeyValuePair<string, string>> collection = localisationsDescription;
																																									KeyValuePair<string, string> pair = default(KeyValuePair<string, string>);
																																									// Each pair is a nested message. StartSubItem
																																									// confines the reader to it, and EndSubItem returns
																																									// to the outer message, so the pair overload of Read
																																									// sees only the pair's own fields.
																																									SubItemToken subItemToken = ProtoReader.StartSubItem(source);
																																									KeyValuePair<string, string> item = DataModelSerializer.Read(pair, source);
																																									ProtoReader.EndSubItem(subItemToken, source);
																																									// Adding through ICollection calls Dictionary's Add,
																																									// which throws when the key is already present. A
																																									// key repeated in the stream, or one already in a
																																									// dictionary being merged into, therefore fails the
																																									// read instead of overwriting.
																																									collection.Add(item);
																																								}
																																								while (source.TryReadFieldHeader(fieldNumber));
																																								// result is non-null only when a new dictionary was
																																								// built. Example: a null property plus two pairs
																																								// yields a new two-entry dictionary, assigned below.
																																								// An existing one-entry dictionary instead grows to
																																								// three in place and is not reassigned.
																																								Dictionary<string, string> result = ((original == localisationsDescription) ? null : localisationsDescription);
																																								if (result != null)
																																								{
																																									metadata.localisationsDescription = result;
																																									continue;
																																								}
																																								continue;
																																							}
																																							else
																																							{
																																								// Field 38, localisationsName, uses the same
																																								// repeated-pair handling as field 39, including the
																																								// duplicate-key rule.
																																								if (__instance == null)
																																								{
																																									DataModelMeshMetadata instance = new DataModelMeshMetadata();
																																									ProtoReader.NoteObject(instance, source);
																																									__instance = instance;
																																								}
																																								DataModelMeshMetadata metadata = __instance;
																																								Dictionary<string, string> localisationsName = metadata.localisationsName;
																																								Dictionary<string, string> original = localisationsName;
																																								if (localisationsName == null)
																																								{
																																									localisationsName = new Dictionary<string, string>();
																																								}
																																								fieldNumber = source.FieldNumber;
																																								do
																																								{
																																									ICollection<KeyValuePair<string, string>> collection = localisationsName;
																																									KeyValuePair<string, string> pair = default(KeyValuePair<string, string>);
																																									SubItemToken subItemToken = ProtoReader.StartSubItem(source);
																																									KeyValuePair<string, string> item = DataModelSerializer.Read(pair, source);
																																									ProtoReader.EndSubItem(subItemToken, source);
																																									collection.Add(item);
																																								}
																																								while (source.TryReadFieldHeader(fieldNumber));
																																								Dictionary<string, string> result = ((original == localisationsName) ? null : localisationsName);
																																								if (result != null)
																																								{
																																									metadata.localisationsName = result;
																																									continue;
																																								}
																																								continue;
																																							}
																																						}
																																						else
																																						{
																																							// Field 37, readOnly. Boolean fields overwrite the
																																							// current value; when the field is absent, the value
																																							// is left as it was.
																																							if (__instance == null)
																																							{
																																								__instance = new DataModelMeshMetadata();
																																								ProtoReader.NoteObject(__instance, source);
																																							}
																																							__instance.readOnly = source.ReadBoolean();
																																							continue;
																																						}
																																					}
																																					else
																																					{
																																						// Field 36, parentUID.
																																						if (__instance == null)
																																						{
																																							__instance = new DataModelMeshMetadata();
																																							ProtoReader.NoteObject(__instance, source);
																																						}
																																						DataModelMeshMetadata metadata = __instance;
																																						// A string is assigned only when ReadString returns
																																						// non-null, so otherwise the existing value is kept.
																																						// Every string branch follows this pattern.
																																						string parentUID = source.ReadString();
																																						if (parentUID != null)
																																						{
																																							metadata.parentUID = parentUID;
																																							continue;
																																						}
																																						continue;
																																					}
																																				}
																																				else
																																				{
																																					// Field 35, originalCost.
																																					if (__instance == null)
																																					{
																																						__instance = new DataModelMeshMetadata();
																																						ProtoReader.NoteObject(__instance, source);
																																					}
																																					// ReadInt32 decodes the varint. If the field occurs
																																					// again, the later value replaces the earlier one.
																																					__instance.originalCost = source.ReadInt32();
																																					continue;
																																				}
																																			}
																																			else
																																			{
																																				// Field 34, isGenerated. Fields 33 and 32 below are
																																				// wasDeleted and isInHeroDrawer.
																																				if (__instance == null)
																																				{
																																					__instance = new DataModelMeshMetadata();
																																					ProtoReader.NoteObject(__instance, source);
																																				}
																																				__instance.isGenerated = source.ReadBoolean();
																																				continue;
																																			}
																																		}
																																		else
																																		{
																																			if (__instance == null)
																																			{
																																				__instance = new DataModelMeshMetadata();
																																				ProtoReader.NoteObject(__instance, source);
																																			}
																																			__instance.wasDeleted = source.ReadBoolean();
																																			continue;
																																		}
																																	}
																																	else
																																	{
																																		if (__instance == null)
																																		{
																																			__instance = new DataModelMeshMetadata();
																																			ProtoReader.NoteObject(__instance, source);
																																		}
																																		__instance.isInHeroDrawer = source.ReadBoolean();
																																		continue;
																																	}
																																}
																																else
																																{
																																	// Field 31, designUid. No branch exists for 30, so
																																	// 30 falls through to SkipField.
																																	if (__instance == null)
																																	{
																																		__instance = new DataModelMeshMetadata();
																																		ProtoReader.NoteObject(__instance, source);
																																	}
																																	DataModelMeshMetadata metadata = __instance;
																																	string designUid = source.ReadString();
																																	if (designUid != null)
																																	{
																																		metadata.designUid = designUid;
																																		continue;
																																	}
																																	continue;
																																}
																															}
																															else
																															{
																																// Field 29, extraTextureUrl.
																																if (__instance == null)
																																{
																																	__instance = new DataModelMeshMetadata();
																																	ProtoReader.NoteObject(__instance, source);
																																}
																																DataModelMeshMetadata metadata = __instance;
																																string extraTextureUrl = source.ReadString();
																																if (extraTextureUrl != null)
																																{
																																	metadata.extraTextureUrl = extraTextureUrl;
																																	continue;
																																}
																																continue;
																															}
																														}
																														else
																														{
																															// Field 28, unlockedOn.
																															if (__instance == null)
																															{
																																__instance = new DataModelMeshMetadata();
																																ProtoReader.NoteObject(__instance, source);
																															}
																															// BclHelpers.ReadDateTime reads protobuf-net's
																															// nested DateTime form, the same form Write produces
																															// with a length-delimited header.
																															__instance.unlockedOn = BclHelpers.ReadDateTime(source);
																															continue;
																														}
																													}
																													else
																													{
																														// Field 27, drawerID. Field 26 below is
																														// assetVersion.
																														if (__instance == null)
																														{
																															__instance = new DataModelMeshMetadata();
																															ProtoReader.NoteObject(__instance, source);
																														}
																														__instance.drawerID = source.ReadInt32();
																														continue;
																													}
																												}
																												else
																												{
																													if (__instance == null)
																													{
																														__instance = new DataModelMeshMetadata();
																														ProtoReader.NoteObject(__instance, source);
																													}
																													__instance.assetVersion = source.ReadInt32();
																													continue;
																												}
																											}
																											else
																											{
																												// Field 25, localisedName. Field 24 below is
																												// category.
																												if (__instance == null)
																												{
																													DataModelMeshMetadata instance = new DataModelMeshMetadata();
																													ProtoReader.NoteObject(instance, source);
																													__instance = instance;
																												}
																												DataModelMeshMetadata metadata = __instance;
																												string localisedName = source.ReadString();
																												if (localisedName != null)
																												{
																													metadata.localisedName = localisedName;
																													continue;
																												}
																												continue;
																											}
																										}
																										else
																										{
																											if (__instance == null)
																											{
																												DataModelMeshMetadata instance = new DataModelMeshMetadata();
																												ProtoReader.NoteObject(instance, source);
																												__instance = instance;
																											}
																											DataModelMeshMetadata metadata = __instance;
																											string category = source.ReadString();
																											if (category != null)
																											{
																												metadata.category = category;
																												continue;
																											}
																											continue;
																										}
																									}
																									else
																									{
																										// Field 23, isInVoxelDrawer. Fields 22 and 21 below
																										// are isModifiedLocally and isOnServer.
																										if (__instance == null)
																										{
																											__instance = new DataModelMeshMetadata();
																											ProtoReader.NoteObject(__instance, source);
																										}
																										__instance.isInVoxelDrawer = source.ReadBoolean();
																										continue;
																									}
																								}
																								else
																								{
																									if (__instance == null)
																									{
																										__instance = new DataModelMeshMetadata();
																										ProtoReader.NoteObject(__instance, source);
																									}
																									__instance.isModifiedLocally = source.ReadBoolean();
																									continue;
																								}
																							}
																							else
																							{
																								if (__instance == null)
																								{
																									__instance = new DataModelMeshMetadata();
																									ProtoReader.NoteObject(__instance, source);
																								}
																								__instance.isOnServer = source.ReadBoolean();
																								continue;
																							}
																						}
																						else
																						{
																							// Field 20, ownerName. Field 19 below is cost.
																							if (__instance == null)
																							{
																								__instance = new DataModelMeshMetadata();
																								ProtoReader.NoteObject(__instance, source);
																							}
																							DataModelMeshMetadata metadata = __instance;
																							string ownerName = source.ReadString();
																							if (ownerName != null)
																							{
																								metadata.ownerName = ownerName;
																								continue;
																							}
																							continue;
																						}
																					}
																					else
																					{
																						if (__instance == null)
																						{
																							__instance = new DataModelMeshMetadata();
																							ProtoReader.NoteObject(__instance, source);
																						}
																						__instance.cost = source.ReadInt32();
																						continue;
																					}
																				}
																				else
																				{
																					// Field 18, localisedDescription. Field 17 below is
																					// unlocked and field 16 is source_link.
																					if (__instance == null)
																					{
																						__instance = new DataModelMeshMetadata();
																						ProtoReader.NoteObject(__instance, source);
																					}
																					DataModelMeshMetadata metadata = __instance;
																					string localisedDescription = source.ReadString();
																					if (localisedDescription != null)
																					{
																						metadata.localisedDescription = localisedDescription;
																						continue;
																					}
																					continue;
																				}
																			}
																			else
																			{
																				if (__instance == null)
																				{
																					__instance = new DataModelMeshMetadata();
																					ProtoReader.NoteObject(__instance, source);
																				}
																				__instance.unlocked = source.ReadBoolean();
																				continue;
																			}
																		}
																		else
																		{
																			if (__instance == null)
																			{
																				__instance = new DataModelMeshMetadata();
																				ProtoReader.NoteObject(__instance, source);
																			}
																			DataModelMeshMetadata metadata = __instance;
																			string source_link = source.ReadString();
																			if (source_link != null)
																			{
																				metadata.source_link = source_link;
																				continue;
																			}
																			continue;
																		}
																	}
																	else
																	{
																		// Field 15, tagDatas, holds nested messages decoded
																		// by the DataModelTag overload of Read. Elements are
																		// appended to an existing list in place; a new list
																		// is assigned only when the property was null.
																		if (__instance == null)
																		{
																			DataModelMeshMetadata instance = new DataModelMeshMetadata();
																			ProtoReader.NoteObject(instance, source);
																			__instance = instance;
																		}
																		DataModelMeshMetadata metadata = __instance;
																		List<DataModelTag> tagDatas = metadata.tagDatas;
																		List<DataModelTag> original = tagDatas;
																		if (tagDatas == null)
																		{
																			tagDatas = new List<DataModelTag>();
																		}
																		// Same same-number repeat loop as the map fields:
																		// consecutive field-15 headers are consumed here,
																		// and any other number goes back to the outer loop.
																		fieldNumber = source.FieldNumber;
																		do
																		{
																			List<DataModelTag> target = tagDatas;
																			SubItemToken subItemToken = ProtoReader.StartSubItem(source);
																			// The item is bracketed by StartSubItem and
																			// EndSubItem so its fields are not mixed with the
																			// outer mesh fields. The type's default value is
																			// passed in place of an existing element.
																			DataModelTag item = DataModelSerializer.Read(default(DataModelTag), source);
																			ProtoReader.EndSubItem(subItemToken, source);
																			target.Add(item);
																		}
																		while (source.TryReadFieldHeader(fieldNumber));
																		// result is non-null only when the list was created
																		// above, so an existing list is never replaced, only
																		// extended.
																		List<DataModelTag> result = ((original == tagDatas) ? null : tagDatas);
																		if (result != null)
																		{
																			metadata.tagDatas = result;
																			continue;
																		}
																		continue;
																	}
																}
																else
																{
																	// Field 14, languageCode. Field 13 below is
																	// largePictureUrl, 12 is isInToyDesignerDrawer and
																	// 11 is pictureUrl.
																	if (__instance == null)
																	{
																		__instance = new DataModelMeshMetadata();
																		ProtoReader.NoteObject(__instance, source);
																	}
																	DataModelMeshMetadata metadata = __instance;
																	string languageCode = source.ReadString();
																	if (languageCode != null)
																	{
																		metadata.languageCode = languageCode;
																		continue;
																	}
																	continue;
																}
															}
															else
															{
																if (__instance == null)
																{
																	__instance = new DataModelMeshMetadata();
																	ProtoReader.NoteObject(__instance, source);
																}
																DataModelMeshMetadata metadata = __instance;
																string largePictureUrl = source.ReadString();
																if (largePictureUrl != null)
																{
																	metadata.largePictureUrl = largePictureUrl;
																	continue;
																}
																continue;
															}
														}
														else
														{
															if (__instance == null)
															{
																__instance = new DataModelMeshMetadata();
																ProtoReader.NoteObject(__instance, source);
															}
															__instance.isInToyDesignerDrawer = source.ReadBoolean();
															continue;
														}
													}
													else
													{
														if (__instance == null)
														{
															__instance = new DataModelMeshMetadata();
															ProtoReader.NoteObject(__instance, source);
														}
														DataModelMeshMetadata metadata = __instance;
														string pictureUrl = source.ReadString();
														if (pictureUrl != null)
														{
															metadata.pictureUrl = pictureUrl;
															continue;
														}
														continue;
													}
												}
												else
												{
													// Field 10, meshType. The raw integer is checked
													// against the accepted set, 0 to 4 and 100 to 117.
													// For example, 105 becomes (MeshType)105, while 5 or
													// 99 reaches ThrowEnumException.
													if (__instance == null)
													{
														__instance = new DataModelMeshMetadata();
														ProtoReader.NoteObject(__instance, source);
													}
													// fieldNumber is reused here to hold the raw enum
													// value. The loop condition reads a fresh header
													// before the variable is used as a field number
													// again.
													fieldNumber = source.ReadInt32();
													if (fieldNumber == 0)
													{
														meshType = 0;
													}
													else if (fieldNumber == 1)
													{
														meshType = (MeshType)1;
													}
													else if (fieldNumber == 2)
													{
														meshType = (MeshType)2;
													}
													else if (fieldNumber == 3)
													{
														meshType = (MeshType)3;
													}
													else if (fieldNumber == 4)
													{
														meshType = (MeshType)4;
													}
													else if (fieldNumber == 100)
													{
														meshType = (MeshType)100;
													}
													else if (fieldNumber == 101)
													{
														meshType = (MeshType)101;
													}
													else if (fieldNumber == 102)
													{
														meshType = (MeshType)102;
													}
													else if (fieldNumber == 103)
													{
														meshType = (MeshType)103;
													}
													else if (fieldNumber == 104)
													{
														meshType = (MeshType)104;
													}
													else if (fieldNumber == 105)
													{
														meshType = (MeshType)105;
													}
													else if (fieldNumber == 106)
													{
														meshType = (MeshType)106;
													}
													else if (fieldNumber == 107)
													{
														meshType = (MeshType)107;
													}
													else if (fieldNumber == 108)
													{
														meshType = (MeshType)108;
													}
													else if (fieldNumber == 109)
													{
														meshType = (MeshType)109;
													}
													else if (fieldNumber == 110)
													{
														meshType = (MeshType)110;
													}
													else if (fieldNumber == 111)
													{
														meshType = (MeshType)111;
													}
													else if (fieldNumber == 112)
													{
														meshType = (MeshType)112;
													}
													else if (fieldNumber == 113)
													{
														meshType = (MeshType)113;
													}
													else if (fieldNumber == 114)
													{
														meshType = (MeshType)114;
													}
													else if (fieldNumber == 115)
													{
														meshType = (MeshType)115;
													}
													else if (fieldNumber == 116)
													{
														meshType = (MeshType)116;
													}
													else
													{
														// Every value not matched above arrives here. Only
														// 117 is accepted; any other value goes to
														// ThrowEnumException and the read fails.
														if (fieldNumber != 117)
														{
															source.ThrowEnumException(typeof(MeshType), fieldNumber);
														}
														meshType = (MeshType)117;
													}
													// The property is written only after the value has
													// passed the check above.
													__instance.meshType = meshType;
													continue;
												}
											}
											else
											{
												// Field 9, tags. A run of consecutive string entries
												// is gathered into a list, then appended after any
												// elements the array already holds.
												if (__instance == null)
												{
													DataModelMeshMetadata instance = new DataModelMeshMetadata();
													ProtoReader.NoteObject(instance, source);
													__instance = instance;
												}
												DataModelMeshMetadata metadata = __instance;
												string[] tags = metadata.tags;
												string[] array;
												List<string> list = new List<string>();
												// Keeps the number for the same-number repeat check,
												// as in the other repeated fields.
												fieldNumber = source.FieldNumber;
												do
												{
													list.Add(source.ReadString());
												}
												while (source.TryReadFieldHeader(fieldNumber));
												// fieldNumber now means the count of tags already
												// present: 0 when the array is null, otherwise its
												// length.
												if (tags == null)
												{
													fieldNumber = 0;
												}
												else
												{
													fieldNumber = tags.Length;
												}
												// Example: two existing tags and three read ones
												// give a five-slot array, with the old tags at 0 and
												// 1 and the new ones at 2 to 4. With no old tags,
												// only the list is copied, starting at index 0.
												array = new string[fieldNumber + list.Count];
												if (fieldNumber != 0)
												{
													tags.CopyTo(array, 0);
												}
												list.CopyTo(array, fieldNumber);
												if (array != null)
												{
													metadata.tags = array;
													continue;
												}
												continue;
											}
										}
										else
										{
											// Field 8, modificationDate, read in the same nested
											// DateTime form as field 28.
											if (__instance == null)
											{
												__instance = new DataModelMeshMetadata();
												ProtoReader.NoteObject(__instance, source);
											}
											__instance.modificationDate = BclHelpers.ReadDateTime(source);
											continue;
										}
									}
									else
									{
										// Field 7, isTemplate. Fields 6 to 3 below are useCount,
										// isInDrawer, isPublic and ownerID.
										if (__instance == null)
										{
											__instance = new DataModelMeshMetadata();
											ProtoReader.NoteObject(__instance, source);
										}
										__instance.isTemplate = source.ReadBoolean();
										continue;
									}
								}
								else
								{
									if (__instance == null)
									{
										__instance = new DataModelMeshMetadata();
										ProtoReader.NoteObject(__instance, source);
									}
									__instance.useCount = source.ReadInt32();
									continue;
								}
							}
							else
							{
								if (__instance == null)
								{
									__instance = new DataModelMeshMetadata();
									ProtoReader.NoteObject(__instance, source);
								}
								__instance.isInDrawer = source.ReadBoolean();
								continue;
							}
						}
						else
						{
							if (__instance == null)
							{
								__instance = new DataModelMeshMetadata();
								ProtoReader.NoteObject(__instance, source);
							}
							__instance.isPublic = source.ReadBoolean();
							continue;
						}
					}
					else
					{
						if (__instance == null)
						{
							__instance = new DataModelMeshMetadata();
							ProtoReader.NoteObject(__instance, source);
						}
						__instance.ownerID = source.ReadInt32();
						continue;
					}
				}
				else
				{
					// Field 2, uniqueID.
					if (__instance == null)
					{
						__instance = new DataModelMeshMetadata();
						ProtoReader.NoteObject(__instance, source);
					}
					DataModelMeshMetadata metadata = __instance;
					string uniqueID = source.ReadString();
					if (uniqueID != null)
					{
						metadata.uniqueID = uniqueID;
						continue;
					}
					continue;
				}
			}
			else
			{
				// Field 1, meshName. The object is created here by the same lazy pattern as in
				// every other branch.
				if (__instance == null)
				{
					DataModelMeshMetadata instance = new DataModelMeshMetadata();
					ProtoReader.NoteObject(instance, source);
					__instance = instance;
				}
				DataModelMeshMetadata metadata = __instance;
				string meshName = source.ReadString();
				if (meshName != null)
				{
					metadata.meshName = meshName;
					continue;
				}
				continue;
			}
		}
		// Reached at the end of the message. An empty message still yields a newly created,
		// registered instance, so callers never get null.
		if (__instance == null)
		{
			__instance = new DataModelMeshMetadata();
			ProtoReader.NoteObject(__instance, source);
		}
		return __instance;
	}

	/// <summary>
	/// Writes texture metadata fields 1 to 8 in number order. The Read overload below uses the same
	/// numbers, so the two must change together.
	/// </summary>
	private static void Write(DataModelTextureMetadata __instance, ProtoWriter dest)
	{
		// Only the exact type is accepted. A derived instance makes ThrowUnexpectedSubtype raise
		// an error rather than write only the base fields.
		Type type = __instance.GetType();
		if (type != typeof(DataModelTextureMetadata))
		{
			TypeModel.ThrowUnexpectedSubtype(typeof(DataModelTextureMetadata), type);
		}
		string textureName = __instance.textureName;
		// A null string is left out entirely. On reading, an absent field leaves the target's
		// current value untouched.
		if (textureName != null)
		{
			ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
			ProtoWriter.WriteString(textureName, dest);
		}
		string uniqueID = __instance.uniqueID;
		if (uniqueID != null)
		{
			ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
			ProtoWriter.WriteString(uniqueID, dest);
		}
		int ownerID = __instance.ownerID;
		// Zero and false are also left out, so they read back as zero or false only when the
		// receiving object already holds that value.
		if (ownerID != 0)
		{
			ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
			ProtoWriter.WriteInt32(ownerID, dest);
		}
		bool isPublic = __instance.isPublic;
		if (isPublic)
		{
			ProtoWriter.WriteFieldHeader(4, WireType.Variant, dest);
			ProtoWriter.WriteBoolean(isPublic, dest);
		}
		bool isInDrawer = __instance.isInDrawer;
		if (isInDrawer)
		{
			ProtoWriter.WriteFieldHeader(5, WireType.Variant, dest);
			ProtoWriter.WriteBoolean(isInDrawer, dest);
		}
		int useCount = __instance.useCount;
		if (useCount != 0)
		{
			ProtoWriter.WriteFieldHeader(6, WireType.Variant, dest);
			ProtoWriter.WriteInt32(useCount, dest);
		}
		// Unlike the other members, the date has no default check and is always written, as a
		// length-delimited nested value that BclHelpers.ReadDateTime reads back.
		DateTime dateTime = __instance.modificationDate;
		ProtoWriter.WriteFieldHeader(7, WireType.String, dest);
		BclHelpers.WriteDateTime(dateTime, dest);
		string[] tags = __instance.tags;
		// Tags are written unpacked, one field-8 header per element. Null elements are dropped, so
		// {"a", null, "b"} reads back as two tags.
		if (tags != null)
		{
			foreach (string tag in tags)
			{
				if (tag != null)
				{
					ProtoWriter.WriteFieldHeader(8, WireType.String, dest);
					ProtoWriter.WriteString(tag, dest);
				}
			}
		}
	}

	/// <summary>
	/// Reads texture metadata: 1 textureName, 2 uniqueID, 3 ownerID, 4 isPublic, 5 isInDrawer, 6
	/// useCount, 7 modificationDate, 8 tags. Any other number is skipped. Creation is lazy, values
	/// merge into an existing instance, and the result is never null, just as in the mesh reader.
	/// </summary>
	private static DataModelTextureMetadata Read(DataModelTextureMetadata __instance, ProtoReader source)
	{
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
		{
			if (fieldNumber != 1)
			{
				if (fieldNumber != 2)
				{
					if (fieldNumber != 3)
					{
						if (fieldNumber != 4)
						{
							if (fieldNumber != 5)
							{
								if (fieldNumber != 6)
								{
									if (fieldNumber != 7)
									{
										if (fieldNumber != 8)
										{
											// Unknown field. The object is still created and
											// registered before SkipField discards the value.
											if (__instance == null)
											{
												__instance = new DataModelTextureMetadata();
												ProtoReader.NoteObject(__instance, source);
											}
											source.SkipField();
											continue;
										}
										if (__instance == null)
										{
											DataModelTextureMetadata instance = new DataModelTextureMetadata();
											ProtoReader.NoteObject(instance, source);
											__instance = instance;
										}
										DataModelTextureMetadata metadata = __instance;
										// Tags merge as in mesh field 9: the strings read here are
										// appended after any the array already holds.
										string[] tags = metadata.tags;
										string[] array;
										List<string> list = new List<string>();
										// Keeps field 8's number, so the do-while below consumes
										// only consecutive tag entries.
										fieldNumber = source.FieldNumber;
										do
										{
											list.Add(source.ReadString());
										}
										while (source.TryReadFieldHeader(fieldNumber));
										if (tags == null)
										{
											fieldNumber = 0;
										}
										else
										{
											fieldNumber = tags.Length;
										}
										// Example: an empty array plus four read strings gives a
										// four-slot array filled from index 0. Three existing tags
										// plus one read string gives four slots, with the new one
										// at index 3.
										array = new string[fieldNumber + list.Count];
										if (fieldNumber != 0)
										{
											tags.CopyTo(array, 0);
										}
										list.CopyTo(array, fieldNumber);
										if (array != null)
										{
											metadata.tags = array;
											continue;
										}
										continue;
									}
									else
									{
										if (__instance == null)
										{
											__instance = new DataModelTextureMetadata();
											ProtoReader.NoteObject(__instance, source);
										}
										// The same nested DateTime form that Write emits
										// unconditionally under field 7.
										__instance.modificationDate = BclHelpers.ReadDateTime(source);
										continue;
									}
								}
								else
								{
									if (__instance == null)
									{
										__instance = new DataModelTextureMetadata();
										ProtoReader.NoteObject(__instance, source);
									}
									__instance.useCount = source.ReadInt32();
									continue;
								}
							}
							else
							{
								if (__instance == null)
								{
									__instance = new DataModelTextureMetadata();
									ProtoReader.NoteObject(__instance, source);
								}
								__instance.isInDrawer = source.ReadBoolean();
								continue;
							}
						}
						else
						{
							if (__instance == null)
							{
								__instance = new DataModelTextureMetadata();
								ProtoReader.NoteObject(__instance, source);
							}
							__instance.isPublic = source.ReadBoolean();
							continue;
						}
					}
					else
					{
						if (__instance == null)
						{
							__instance = new DataModelTextureMetadata();
							ProtoReader.NoteObject(__instance, source);
						}
						__instance.ownerID = source.ReadInt32();
						continue;
					}
				}
				else
				{
					if (__instance == null)
					{
						__instance = new DataModelTextureMetadata();
						ProtoReader.NoteObject(__instance, source);
					}
					DataModelTextureMetadata metadata = __instance;
					string uniqueID = source.ReadString();
					if (uniqueID != null)
					{
						metadata.uniqueID = uniqueID;
						continue;
					}
					continue;
				}
			}
			else
			{
				// Field 1, textureName. Like every string field here, it is kept unchanged when
				// ReadString returns null.
				if (__instance == null)
				{
					DataModelTextureMetadata instance = new DataModelTextureMetadata();
					ProtoReader.NoteObject(instance, source);
					__instance = instance;
				}
				DataModelTextureMetadata metadata = __instance;
				string textureName = source.ReadString();
				if (textureName != null)
				{
					metadata.textureName = textureName;
					continue;
				}
				continue;
			}
		}
		// An empty message still produces a new, registered instance.
		if (__instance == null)
		{
			__instance = new DataModelTextureMetadata();
			ProtoReader.NoteObject(__instance, source);
		}
		return __instance;
	}

	/// <summary>
	/// Writes video metadata. Fields 1 to 6 share their numbers and omission rules with texture
	/// metadata; then come 7 videoUrl, 8 thumbnailUrl and 9 tags. This type has no date field.
	/// </summary>
	private static void Write(DataModelVideoMetadata __instance, ProtoWriter dest)
	{
		// Exact-type check, as for texture metadata: a derived instance raises an error instead of
		// being written.
		Type type = __instance.GetType();
		if (type != typeof(DataModelVideoMetadata))
		{
			TypeModel.ThrowUnexpectedSubtype(typeof(DataModelVideoMetadata), type);
		}
		string videoName = __instance.videoName;
		if (videoName != null)
		{
			ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
			ProtoWriter.WriteString(videoName, dest);
		}
		string uniqueID = __instance.uniqueID;
		if (uniqueID != null)
		{
			ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
			ProtoWriter.WriteString(uniqueID, dest);
		}
		int ownerID = __instance.ownerID;
		if (ownerID != 0)
		{
			ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
			ProtoWriter.WriteInt32(ownerID, dest);
		}
		bool isPublic = __instance.isPublic;
		if (isPublic)
		{
			ProtoWriter.WriteFieldHeader(4, WireType.Variant, dest);
			ProtoWriter.WriteBoolean(isPublic, dest);
		}
		bool isInDrawer = __instance.isInDrawer;
		if (isInDrawer)
		{
			ProtoWriter.WriteFieldHeader(5, WireType.Variant, dest);
			ProtoWriter.WriteBoolean(isInDrawer, dest);
		}
		int useCount = __instance.useCount;
		if (useCount != 0)
		{
			ProtoWriter.WriteFieldHeader(6, WireType.Variant, dest);
			ProtoWriter.WriteInt32(useCount, dest);
		}
		// The URL strings are written only when non-null, like the name and ID above.
		string videoUrl = __instance.videoUrl;
		if (videoUrl != null)
		{
			ProtoWriter.WriteFieldHeader(7, WireType.String, dest);
			ProtoWriter.WriteString(videoUrl, dest);
		}
		string thumbnailUrl = __instance.thumbnailUrl;
		if (thumbnailUrl != null)
		{
			ProtoWriter.WriteFieldHeader(8, WireType.String, dest);
			ProtoWriter.WriteString(thumbnailUrl, dest);
		}
		string[] tags = __instance.tags;
		// Same unpacked tag encoding as for textures, but under field 9, with null entries
		// skipped.
		if (tags != null)
		{
			foreach (string tag in tags)
			{
				if (tag != null)
				{
					ProtoWriter.WriteFieldHeader(9, WireType.String, dest);
					ProtoWriter.WriteString(tag, dest);
				}
			}
		}
	}
}
