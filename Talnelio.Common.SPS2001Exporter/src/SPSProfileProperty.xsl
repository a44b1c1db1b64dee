<?xml version="1.0" encoding="utf-8"?>
<!-- The workspace's profiles (a SEARCH of its content class definitions) as the profile property a document's
     DAV:contentclass fills: <property id="DAV:contentclass" title="Profile" type="Choice"> with one choice a
     profile title (the exporter writes a document's profile title in it). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:a="DAV:"
    xmlns:o="urn:schemas-microsoft-com:office:office" exclude-result-prefixes="a o">
  <xsl:output method="xml" indent="no" omit-xml-declaration="yes"/>
  <xsl:template match="/">
    <property id="DAV:contentclass" title="Profile" type="Choice">
      <choices>
        <xsl:for-each select="a:multistatus/a:response/a:propstat/a:prop[string(o:Title)]">
          <choice><xsl:value-of select="o:Title"/></choice>
        </xsl:for-each>
      </choices>
    </property>
  </xsl:template>
</xsl:stylesheet>
